using System.Linq;
using System.Text.RegularExpressions;

namespace MelroNex.Helpers
{
    /// <summary>
    /// The Italian fiscal code's check: 16 characters in the code's pattern, the last one the
    /// control character computed from the other 15.
    /// </summary>
    public static class CheckCodiceFiscale
    {
        private static readonly int[] Dispari = { 1, 0, 5, 7, 9, 13, 15, 17, 19, 21, 2, 4, 18, 20, 11, 3, 6, 8, 12, 14, 16, 10, 22, 25, 24, 23 };

        public static bool VerificaCodiceFiscale(string codice)
        {
            codice = (codice ?? "").Trim().ToUpperInvariant();
            if (!Regex.IsMatch(codice, "^[A-Z]{6}[0-9LMNPQRSTUV]{2}[A-Z][0-9LMNPQRSTUV]{2}[A-Z][0-9LMNPQRSTUV]{3}[A-Z]$"))
                return false;
            int somma = codice.Take(15).Select((c, i) =>
            {
                int v = char.IsDigit(c) ? c - '0' : c - 'A';
                return i % 2 == 0 ? Dispari[v] : v;
            }).Sum();
            return codice[15] == (char)('A' + somma % 26);
        }
    }
}
