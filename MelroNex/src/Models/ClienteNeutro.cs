namespace MelroNex.Models
{
    /// <summary>
    /// The client as the server's LoginCliente answers it: one person, whatever shop they join.
    /// </summary>
    public class ClienteNeutro
    {
        public int Id_ClienteNeutro { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string NCellulare { get; set; }
        public string PrefissonCellulare { get; set; }
        public string Email { get; set; }
        public string GUID_ClienteNeutro { get; set; }
    }
}
