// Stand-in for Plugin.Media (Xam.Plugin.Media, not served here): camera and gallery pick. There is
// no camera; the phone host sets CrossMedia.NextPhotoPath to the file the next take/pick returns.
namespace Plugin.Media
{
    using System.Threading;
    using System.Threading.Tasks;
    using Plugin.Media.Abstractions;

    public static class CrossMedia
    {
        private static string nextPhotoPath;

        public static IMedia Current { get; set; } = new MediaImplementation();

        /// <summary>The file the next TakePhotoAsync/PickPhotoAsync returns (once); null: the user cancels.</summary>
        public static string NextPhotoPath
        {
            get => Volatile.Read(ref nextPhotoPath);
            set => Volatile.Write(ref nextPhotoPath, value);
        }

        private class MediaImplementation : IMedia
        {
            /// <summary>
            /// Options are ignored: unlike the plugin, no camera opens and the photo is never
            /// resized, compressed or saved to an album.
            /// </summary>
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Next());

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(Next());

            private static MediaFile Next()
            {
                // Exchange hands each set path out once; an unset or empty path gives null, as a
                // cancel does in the plugin.
                var path = Interlocked.Exchange(ref nextPhotoPath, null);
                return string.IsNullOrEmpty(path) ? null : new MediaFile(path);
            }
        }
    }
}

namespace Plugin.Media.Abstractions
{
    using System.IO;
    using System.Threading.Tasks;

    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full
    }

    public enum CameraDevice
    {
        Rear,
        Front
    }

    public class PickMediaOptions
    {
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public string Name { get; set; }

        public bool SaveToAlbum { get; set; }

        public PhotoSize PhotoSize { get; set; }

        public int CompressionQuality { get; set; } = 100;

        public CameraDevice DefaultCamera { get; set; }

        public bool? AllowCropping { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }

    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}
