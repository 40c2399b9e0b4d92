// Stand-in for the Plugin.Permissions plugin: every permission is granted unless a test's own
// call sets Answer to something else.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation
    {
        public PermissionStatus Answer { get; set; } = PermissionStatus.Granted;

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(Answer);

        /// <summary>
        /// Returns Answer for every T without prompting, unlike the plugin, which asks the user and
        /// returns their choice.
        /// </summary>
        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() => Task.FromResult(Answer);
    }

    public abstract class BasePermission { }

    public class CameraPermission : BasePermission { }

    public class StoragePermission : BasePermission { }
}

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }
}
