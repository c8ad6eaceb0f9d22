/*
 * Abstracts a platform check reporting whether the camera service is enabled.
 */
namespace FenvoVex.Common.DependancyService
{
    public interface ICheckCameraPermissions
    {
        bool IsCameraServiceEnabled();
    }
}
