// Stands in for Xamarin.Essentials.Permissions: the device grants every permission the app asks for.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().ShouldShowRationale();

        public abstract class BasePermission
        {
            /// <summary>
            /// This is always Granted without asking, where Xamarin.Essentials checks the platform
            /// and its RequestAsync may show the system dialog.
            /// </summary>
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);

            public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);

            public virtual bool ShouldShowRationale() => false;

            /// <summary>
            /// This checks nothing, where Xamarin.Essentials throws PermissionException when the
            /// manifest does not declare the permission.
            /// </summary>
            public virtual void EnsureDeclared()
            {
            }
        }

        public class CalendarRead : BasePermission { }
        public class CalendarWrite : BasePermission { }
        public class Camera : BasePermission { }
        public class ContactsRead : BasePermission { }
        public class ContactsWrite : BasePermission { }
        public class LocationWhenInUse : BasePermission { }
        public class LocationAlways : BasePermission { }
        public class StorageRead : BasePermission { }
        public class StorageWrite : BasePermission { }
    }
}
