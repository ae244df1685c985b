/*
 * View model for the privacy page. It records a "Privacy" analytics event when the page is
 * initialized and offers a command that returns to the previous page.
 */
using MelroNex.Models;
using MelroNex.Services;
using MelroNex.Views;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    public class PrivacyViewModel : BindableBase, IInitialize
    {
        INavigationService _navigationService;
        private bool _iswaiting;

        /// <summary>
        /// A new command is built on every read, and it pops the page through the navigation
        /// service.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public bool IsWaiting
        {
            get
            {
                return _iswaiting;
            }
            set
            {
                SetProperty(ref _iswaiting, value);
            }
        }

        public PrivacyViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public async void GoBack()
        {
            await _navigationService.GoBackAsync();
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Runs on each navigation to the page, so every visit counts one event.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Privacy");
        }
    }
}
