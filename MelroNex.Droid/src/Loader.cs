using Acr.UserDialogs;
using MelroNex.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(MelroNex.Droid.Loader))]

namespace MelroNex.Droid
{
    /// <summary>
    /// The Android head's "please wait" overlay: UserDialogs' loading indicator.
    /// </summary>
    public class Loader : ILoaderInterface
    {
        public void Show(string title = "un attimo...") => UserDialogs.Instance.ShowLoading(title);

        public void Hide() => UserDialogs.Instance.HideLoading();
    }
}
