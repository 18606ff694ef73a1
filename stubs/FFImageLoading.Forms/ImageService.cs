// Stand-in for the FFImageLoading package: the image service the app configures at start.
using System;
using System.Net.Http;

namespace FFImageLoading.Config
{
    /// <summary>
    /// Settings for the image service; the app shares its backend HttpClient.
    /// </summary>
    public class Configuration
    {
        public HttpClient HttpClient { get; set; }
    }
}

namespace FFImageLoading.Cache
{
    /// <summary>
    /// Which caches an invalidation clears.
    /// </summary>
    public enum CacheType
    {
        All
    }
}

namespace FFImageLoading
{
    /// <summary>
    /// Holds the configuration given at start; the image views here load nothing themselves.
    /// </summary>
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public Config.Configuration Config { get; private set; }

        public void Initialize(Config.Configuration configuration)
        {
            Config = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }
    }
}
