// Stands in for FFImageLoading's core types (FFImageLoading.Work, FFImageLoading.Cache) that the app and the Forms controls name.
namespace FFImageLoading.Work
{
    /// <summary>A transformation applied to a loaded image; here it only carries its settings.</summary>
    public interface ITransformation
    {
        string Key { get; }
    }

    /// <summary>Where an image comes from.</summary>
    public enum ImageSource
    {
        Url,
        CompiledResource,
        ApplicationBundle,
        Filepath,
        Stream,
        EmbeddedResource
    }
}

namespace FFImageLoading.Cache
{
    /// <summary>Which caches an image is kept in.</summary>
    public enum CacheType
    {
        Memory,
        Disk,
        All,
        None
    }
}
