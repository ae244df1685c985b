namespace MelroNex.Helpers
{
    /// <summary>The store's rating prompt, as the platform shows it (DependencyService).</summary>
    public interface IRatingService
    {
        void ShowRatingPrompt();
    }

    /// <summary>The platform's local notifications (DependencyService); the app shows them through Plugin.LocalNotification.</summary>
    public interface ILocalNotificationService
    {
    }

    /// <summary>The phone's wallet (DependencyService).</summary>
    public interface IPassKitWallet
    {
    }
}
