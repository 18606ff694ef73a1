// Stand-in for the Plugin.Media package (Xam.Plugin.Media): the photo file and the options the
// app passes to the camera and the gallery. The stand-in keeps the options but does not resize.
using System.IO;

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice
    {
        Rear,
        Front
    }

    public enum PhotoSize
    {
        Full,
        MaxWidthHeight
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }

        public int? MaxWidthHeight { get; set; }

        public int CompressionQuality { get; set; } = 100;
    }

    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }

        public CameraDevice DefaultCamera { get; set; }

        public PhotoSize PhotoSize { get; set; }

        public int? MaxWidthHeight { get; set; }

        public int CompressionQuality { get; set; } = 100;

        public bool? AllowCropping { get; set; }
    }

    public sealed class MediaFile
    {
        readonly string path;

        internal MediaFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The file as given; the stand-in does not apply EXIF orientation.
        /// </summary>
        public Stream GetStreamWithImageRotatedForExternalStorage()
        {
            return File.OpenRead(path);
        }
    }
}
