namespace MelroNex.Models
{
    /// <summary>
    /// A file ("I") or a folder ("F") of the client's documents in the storage.
    /// </summary>
    public class ElementoBlob
    {
        public string Nome { get; set; }

        /// <summary>
        /// The blob's (or folder prefix's) full name in the container.
        /// </summary>
        public string NomeCompleto { get; set; }

        /// <summary>
        /// The folder that holds it: "/" for the client's root, "/A/B" below it.
        /// </summary>
        public string FolderName { get; set; }

        public string Tipo { get; set; }
        public string ImageFolder { get; set; }
    }
}
