// Stand-in for the Plugin.Media package (Xam.Plugin.Media): the phone's camera and photo
// gallery. Both hand back the image file the host was given (PhotoPath), or null when the user
// cancels (PhotoPath is null).
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        /// <summary>
        /// The photo the user takes or picks next; null means the user cancels. Set by the host.
        /// </summary>
        public static string PhotoPath { get; set; }

        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public sealed class MediaImplementation
    {
        internal MediaImplementation()
        {
        }

        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(Photo());
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
        {
            return Task.FromResult(Photo());
        }

        static MediaFile Photo()
        {
            var path = CrossMedia.PhotoPath;
            return path == null ? null : new MediaFile(path);
        }
    }
}
