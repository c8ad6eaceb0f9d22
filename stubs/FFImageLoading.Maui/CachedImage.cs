// Stand-in for FFImageLoading.Maui (not served here): CachedImage is a plain MAUI Image; UseFFImageLoading gives it Image's handler.
using Microsoft.Maui.Handlers;

namespace FFImageLoading.Maui
{
    /// <summary>An image view; MAUI's own Image loading and caching do the work.</summary>
    public class CachedImage : Image
    {
    }

    public static class MauiAppBuilderExtensions
    {
        public static MauiAppBuilder UseFFImageLoading(this MauiAppBuilder builder)
        {
            builder.ConfigureMauiHandlers(handlers => handlers.AddHandler<CachedImage, ImageHandler>());
            return builder;
        }
    }
}

// The app imports these two namespaces but calls nothing in them; each holds one internal type so the imports resolve.
namespace FFImageLoading
{
    internal static class NamespaceAnchor
    {
    }
}

namespace FFImageLoading.Helpers
{
    internal static class NamespaceAnchor
    {
    }
}
