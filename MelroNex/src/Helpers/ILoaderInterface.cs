namespace MelroNex.Helpers
{
    /// <summary>
    /// The device's "please wait" overlay, implemented by each platform head (DependencyService).
    /// </summary>
    public interface ILoaderInterface
    {
        void Show(string title = "un attimo...");
        void Hide();
    }
}
