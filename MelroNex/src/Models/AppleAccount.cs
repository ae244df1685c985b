namespace MelroNex.Models
{
    /// <summary>
    /// The account that Sign in with Apple hands back.
    /// </summary>
    public class AppleAccount
    {
        public string UserIdentifier { get; set; }
        public string UserEmail { get; set; }
        public string UserFirstName { get; set; }
        public string UserLastName { get; set; }
    }
}
