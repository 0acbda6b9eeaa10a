// Stand-in for Plugin.Permissions (not served here): answers from CrossPermissions.Granted, a set the
// phone host or a test may change (all granted by default); OpenAppSettings is only counted.
namespace Plugin.Permissions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Plugin.Permissions.Abstractions;

    public static class CrossPermissions
    {
        private static int openAppSettingsCount;

        public static IPermissions Current { get; set; } = new PermissionsImplementation();

        /// <summary>The permissions the user has granted (or grants when asked).</summary>
        public static ISet<Permission> Granted { get; set; } = new HashSet<Permission>((Permission[])Enum.GetValues(typeof(Permission)));

        /// <summary>How often the app opened the system settings page.</summary>
        public static int OpenAppSettingsCount => Volatile.Read(ref openAppSettingsCount);

        private static PermissionStatus StatusOf(Permission permission)
        {
            var granted = Granted;
            lock (granted)
            {
                return granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Denied;
            }
        }

        private class PermissionsImplementation : IPermissions
        {
            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(StatusOf(permission));

            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
                Task.FromResult(permissions.Distinct().ToDictionary(p => p, StatusOf));

            public bool OpenAppSettings()
            {
                Interlocked.Increment(ref openAppSettingsCount);
                return true;
            }
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public enum Permission
    {
        Camera,
        Photos,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);

        bool OpenAppSettings();
    }
}
