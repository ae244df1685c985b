// Stand-in for Prism.Services.IDeviceService (Prism.Forms), written for MelroNex: only the call
// ScannerPageViewModel makes.
using System;
using Xamarin.Forms;

namespace Prism.Services
{
    public interface IDeviceService
    {
        void BeginInvokeOnMainThread(Action action);
    }

    public class DeviceService : IDeviceService
    {
        public void BeginInvokeOnMainThread(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }
    }
}
