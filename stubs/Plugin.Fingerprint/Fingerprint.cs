// Stands in for Plugin.Fingerprint (the fingerprint / Face ID reader, a device): it is always available, and an
// authentication asks yes/no on the text screen through Application.Current.MainPage.DisplayAlert.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Forms;

namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAvailability
    {
        Available,
        NoImplementation,
        NoApi,
        NoPermission,
        NoSensor,
        NoFingerprint,
        Unknown,
        Denied
    }

    public enum FingerprintAuthenticationResultStatus
    {
        Unknown,
        Succeeded,
        FallbackRequested,
        Failed,
        Canceled,
        TooManyAttempts,
        UnknownError,
        NotAvailable,
        Denied
    }

    public enum AuthenticationType
    {
        None,
        Fingerprint,
        Face
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
        public string CancelTitle { get; set; }
        public string FallbackTitle { get; set; }
        public bool AllowAlternativeAuthentication { get; set; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
        public FingerprintAuthenticationResultStatus Status { get; set; }
        public string ErrorMessage { get; set; }
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false);
        Task<AuthenticationType> GetAuthenticationTypeAsync();
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; set; } = new TextScreenFingerprint();
    }

    /// <summary>The reader: "Sì" on the text screen is a recognised finger, "No" a failed one.</summary>
    public class TextScreenFingerprint : IFingerprint
    {
        /// <summary>
        /// The reader is always available here. The real plugin reports states such as NoSensor or
        /// NoFingerprint when the device has no reader or no enrolled finger.
        /// </summary>
        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(true);

        public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false)
            => Task.FromResult(FingerprintAvailability.Available);

        public Task<AuthenticationType> GetAuthenticationTypeAsync() => Task.FromResult(AuthenticationType.Fingerprint);

        /// <summary>
        /// The cancellation token is ignored here, as are the request's CancelTitle, FallbackTitle
        /// and AllowAlternativeAuthentication. The real plugin uses them for its system dialog.
        /// Answering "No" gives Failed, never Canceled.
        /// </summary>
        public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
        {
            var page = Application.Current?.MainPage
                ?? throw new InvalidOperationException("No Application.Current.MainPage to ask on.");
            bool recognised = await page.DisplayAlert(authRequestConfig.Title, authRequestConfig.Reason, "Sì", "No");
            return new FingerprintAuthenticationResult
            {
                Status = recognised ? FingerprintAuthenticationResultStatus.Succeeded : FingerprintAuthenticationResultStatus.Failed
            };
        }
    }
}
