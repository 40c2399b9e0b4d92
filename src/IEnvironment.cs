using System.Threading.Tasks;

namespace MelleNix
{
    public enum Theme { Light, Dark }

    /// <summary>
    /// Answered by the platform head, which registers it in DependencyService.
    /// </summary>
    public interface IEnvironment
    {
        Task<Theme> GetOperatingSystemTheme();
    }
}
