using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace AppTrainer.Helpers
{
    public static class PermissionHelper
    {
        /// <summary>
        /// Returns the permission's status, asking the user for it when it is not granted yet.
        /// </summary>
        public static async Task<PermissionStatus> CheckPermissions(Permission permission)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            if (status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                if (results.ContainsKey(permission))
                {
                    status = results[permission];
                }
            }

            return status;
        }
    }
}
