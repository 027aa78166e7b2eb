// Stand-in for Plugin.Media (Plugin.Media, Plugin.Media.Abstractions): a camera that returns the
// photo a test provides through CrossMedia.Photo and reports no camera otherwise.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        Task<bool> Initialize();

        /// <summary>
        /// Takes a photo; null when none was taken.
        /// </summary>
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    /// <summary>
    /// Where a taken photo is stored.
    /// </summary>
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// A taken photo; disposing it disposes its stream.
    /// </summary>
    public class MediaFile : IDisposable
    {
        readonly Stream stream;

        internal MediaFile(Stream stream)
        {
            this.stream = stream;
        }

        public Stream GetStream() => stream;

        public void Dispose() => stream.Dispose();
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Camera();

        /// <summary>
        /// Gives the data of each photo the camera takes or the XLabs media picker picks; while it
        /// is null the device has no camera and no photos.
        /// </summary>
        public static Func<Stream> Photo { get; set; }

        class Camera : IMedia
        {
            public bool IsCameraAvailable => Photo != null;

            public bool IsTakePhotoSupported => Photo != null;

            public Task<bool> Initialize() => Task.FromResult(true);

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) =>
                Task.FromResult(Photo == null ? null : new MediaFile(Photo()));
        }
    }
}
