/*
 * True only when the device reports full internet access, not local-only access.
 */
using Xamarin.Essentials;

namespace MelroNex.Helpers
{
    public static class NetworkCheck
    {
        public static bool IsInternet() => Connectivity.NetworkAccess == NetworkAccess.Internet;
    }
}
