// Stand-in for FFImageLoading.Forms: CachedImage as an image view (Source, Aspect, cache key factory
// and cache duration only stored; the cache key is worked out from the factory as the library does),
// ICacheKeyFactory, and the renderer's Init.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public interface ICacheKeyFactory
    {
        string GetKey(ImageSource imageSource, object bindingContext);
    }

    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);
        public static readonly BindableProperty CacheKeyFactoryProperty = BindableProperty.Create(nameof(CacheKeyFactory), typeof(ICacheKeyFactory), typeof(CachedImage));
        public static readonly BindableProperty CacheDurationProperty = BindableProperty.Create(nameof(CacheDuration), typeof(TimeSpan?), typeof(CachedImage));
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public ICacheKeyFactory CacheKeyFactory { get => (ICacheKeyFactory)GetValue(CacheKeyFactoryProperty); set => SetValue(CacheKeyFactoryProperty, value); }
        public TimeSpan? CacheDuration { get => (TimeSpan?)GetValue(CacheDurationProperty); set => SetValue(CacheDurationProperty, value); }

        /// <summary>The key the image is cached under: the factory's, else the source's own description.</summary>
        public string CacheKey => CacheKeyFactory != null ? CacheKeyFactory.GetKey(Source, BindingContext) : Source?.ToString();
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static bool Initialized { get; private set; }
        public static void Init(bool? enableFastRenderer = null) => Initialized = true;
    }
}

namespace FFImageLoading { public sealed class ImageService { public static ImageService Instance { get; } = new ImageService(); } }
namespace FFImageLoading.Work { public interface IImageLoaderTask { } }
