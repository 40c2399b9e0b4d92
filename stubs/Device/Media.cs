// Stand-in for the Plugin.Media camera plugin: the camera "takes" the JPEG named by the
// MELLENIX_CAMERA setting, saved as a new file in the data folder; unset means no camera.
using System;
using System.IO;
using System.Threading.Tasks;
using StandIn;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation : IMedia
    {
        static string CameraPicture => Environment.GetEnvironmentVariable("MELLENIX_CAMERA");

        public bool IsCameraAvailable => !string.IsNullOrEmpty(CameraPicture) && File.Exists(CameraPicture);

        public bool IsTakePhotoSupported => true;

        /// <summary>
        /// Of the options, only Directory is used. The real plugin also resizes, compresses and
        /// rotates the photo and may save it to the album as the options ask; this copies the file
        /// unchanged.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (!IsCameraAvailable)
                throw new NotSupportedException("No camera available.");
            string path = Path.Combine(DeviceSettings.SubFolder(Path.Combine("Pictures", options.Directory ?? "")), "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".jpg");
            File.Copy(CameraPicture, path);
            return Task.FromResult(new MediaFile(path));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public enum PhotoSize { Small, Medium, Large, Full, Custom, MaxWidthHeight }

    public enum CameraDevice { Rear, Front }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public bool SaveToAlbum { get; set; }
        public int CompressionQuality { get; set; }
        public int CustomPhotoSize { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int MaxWidthHeight { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public bool RotateImage { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }

        public string Path { get; }

        public Stream GetStreamWithImageRotatedForExternalStorage() => File.OpenRead(Path);
    }
}
