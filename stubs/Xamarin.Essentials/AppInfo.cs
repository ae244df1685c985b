// Stands in for Xamarin.Essentials.AppInfo and DeviceInfo: this app as installed on an Android phone.
using System;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        /// <summary>
        /// These are fixed here, where Xamarin.Essentials reads the package name, app name, version
        /// and build from the installed app.
        /// </summary>
        public static string PackageName => "it.melronex.app";
        public static string Name => "MelroNex";
        public static string VersionString => "1.0";
        public static Version Version => new Version(1, 0);
        public static string BuildString => "1";

        /// <summary>How many times the app opened its page in the device's settings.</summary>
        public static int SettingsShown { get; private set; }

        /// <summary>
        /// Xamarin.Essentials opens the app's page in the system settings; this only counts the
        /// call and sends a notice through MessagingCenter.
        /// </summary>
        public static void ShowSettingsUI()
        {
            SettingsShown++;
            Xamarin.Forms.MessagingCenter.Send<object, string>(typeof(AppInfo), "MelroNex.TextScreen.Notice", "!! SETTINGS " + PackageName);
        }
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public static DevicePlatform Create(string devicePlatform) => new DevicePlatform(devicePlatform);

        public bool Equals(DevicePlatform other) => string.Equals(_name, other._name);
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        private readonly string _name;

        private DeviceIdiom(string name)
        {
            _name = name;
        }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");
        public static DeviceIdiom Unknown { get; } = new DeviceIdiom("Unknown");

        public bool Equals(DeviceIdiom other) => string.Equals(_name, other._name);
        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? string.Empty;
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    /// <summary>An Android 11 phone, the one the text screen stands for.</summary>
    public static class DeviceInfo
    {
        /// <summary>
        /// These are fixed answers, where Xamarin.Essentials asks the running device.
        /// </summary>
        public static string Model => "Pixel 5";
        public static string Manufacturer => "Google";
        public static string Name => "Pixel 5";
        public static string VersionString => "11";
        public static Version Version => new Version(11, 0);
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static DeviceType DeviceType => DeviceType.Virtual;
    }
}
