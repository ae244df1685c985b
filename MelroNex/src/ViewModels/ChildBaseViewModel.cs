using Prism.Mvvm;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// What the pages opened from the home page share: the waiting state their view binds.
    /// </summary>
    public class ChildBaseViewModel : BindableBase
    {
        private bool _isWaiting;

        public bool IsWaiting
        {
            get { return _isWaiting; }
            set { SetProperty(ref _isWaiting, value); }
        }
    }
}
