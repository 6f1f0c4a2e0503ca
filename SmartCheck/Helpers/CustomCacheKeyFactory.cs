/*
 * Builds FFImageLoading cache keys by image source kind, and defines a stream source that carries
 * its own Key to be cached under.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace SmartCheck.Helpers
{
    public class CustomCacheKeyFactory : ICacheKeyFactory
    {
        public string GetKey(ImageSource imageSource, object bindingContext)
        {
            if (imageSource == null)
            {
                return null;
            }

            string suffix = string.Empty;

            if (imageSource is UriImageSource)
            {
                // suffix is always empty, so a Uri source yields its address followed by
                // "+myCustomUriSuffix+", and a file source works the same way.
                return $"{((UriImageSource)imageSource).Uri}+myCustomUriSuffix+{suffix}";
            }
            if (imageSource is FileImageSource)
            {
                return $"{((FileImageSource)imageSource).File}+myCustomFileSuffix+{suffix}";
            }
            if (imageSource is CustomStreamImageSource)
            {
                // The Key alone is the cache key, and a null Key gives an empty string; any other
                // source type, plain StreamImageSource included, throws.
                return $"{((CustomStreamImageSource)imageSource).Key}";
            }

            throw new NotImplementedException("ImageSource type not supported");
        }
    }

    public class CustomStreamImageSource : StreamImageSource
    {
        public string Key
        {
            get;
            set;
        }
    }
}
