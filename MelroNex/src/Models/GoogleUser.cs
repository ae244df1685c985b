using System;

namespace MelroNex.Models
{
    /// <summary>
    /// The account that Google's sign-in hands back.
    /// </summary>
    public class GoogleUser
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string NCellulare { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Google's sign-in, done by each platform's head.
    /// </summary>
    public interface IGoogleManager
    {
        void Login(Action<GoogleUser, string> onLoginComplete);

        void ClearUser();
    }
}
