/*
 * Offers two choices. Action1 asks in a yes/no alert whether to scan a QR code now and opens
 * ScannerPage on yes. A no, or Action2 directly, returns to the barber choice with refresh=true.
 * Each action records an analytics event first.
 */
using MelroNex.Models;
using MelroNex.Resources;
using MelroNex.Services;
using MelroNex.Views;
using Plugin.Calendars;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    public class ScansionaSubitoViewModel : BindableBase, IInitialize
    {
        INavigationService _navigationService;

        public DelegateCommand Action1Command => new DelegateCommand(Action1);
        public DelegateCommand Action2Command => new DelegateCommand(Action2);

        public ScansionaSubitoViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        private async void Action1()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ScansionaSubito | Action1");
            if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.RegistrazioneDue, AppResources.QrCodeMsgDue, AppResources.Si, AppResources.No) == true)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ScannerPage");
                // The leading slash makes this an absolute navigation, so ScannerPage replaces the
                // current stack.
                await _navigationService.NavigateAsync("/ScannerPage");
            }
            else
            {
                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("refresh", true);
                // iOS pushes SceltaBarbiere onto the current stack, while other platforms use the
                // absolute form, which resets the stack. Neither is animated.
                if (Device.RuntimePlatform == "iOS")
                {
                    await _navigationService.NavigateAsync("SceltaBarbiere", parameters, null, false);
                }
                else
                {
                    await _navigationService.NavigateAsync("/SceltaBarbiere", parameters, null, false);
                }
            }
        }

        private void Action2()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ScansionaSubito | Action2");
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("refresh", true);
            if (Device.RuntimePlatform == "iOS")
            {
                // The navigation is started without being awaited, so the command returns before
                // the page changes.
                _navigationService.NavigateAsync("SceltaBarbiere", parameters, null, false);
            }
            else
            {
                _navigationService.NavigateAsync("/SceltaBarbiere", parameters, null, false);
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public void Initialize(INavigationParameters parameters)
        {

        }
    }
}
