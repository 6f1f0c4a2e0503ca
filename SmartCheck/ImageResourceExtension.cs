using FFImageLoading;
using SmartCheck.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck
{
    /// <summary>
    /// ContentProperty lets XAML pass the resource name as the extension's positional value.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        /// <summary>
        /// Bytes are cached per resource name for the life of the process. Each image source opens
        /// a new MemoryStream over the shared array, so readers never share a stream position.
        /// </summary>
        private static Dictionary<string, byte[]> resourceBytesCache = new Dictionary<string, byte[]>();

        private static Assembly sourceAssembly = typeof(ImageResourceExtension).GetTypeInfo().Assembly;

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }

            //Forzamos que el memoryStream solo se cree una vez, asi se evita un problema de stask overflow cuando se cambia el idioma de la app, con un update se soluciono este problema,
            //pero se sigue usando este metodo por si en un futuro se mete el codigo en un nuget que puede ser actualizado sin cambiar de solucion.
            if (!resourceBytesCache.ContainsKey(Source))
            {
                if (sourceAssembly == null)
                {
                    var getCallingAssemblyMethod = typeof(Assembly).GetTypeInfo().GetDeclaredMethod("GetCallingAssembly");
                    if (getCallingAssemblyMethod != null)
                    {
                        sourceAssembly = (Assembly)getCallingAssemblyMethod.Invoke(null, new object[0]);
                    }
                    else
                    {
                        return null;
                    }
                }
                using Stream stream = sourceAssembly.GetManifestResourceStream(Source);
                // GetManifestResourceStream returns null when no resource has this exact,
                // case-sensitive name.
                resourceBytesCache.Add(Source, stream.ToByteArray());
            }

            // Key is the resource name, so every source for the same resource carries the same
            // key.
            return new CustomStreamImageSource()
            {
                Key = Source,
                Stream = token => Task.FromResult((Stream)new MemoryStream(resourceBytesCache[Source]))
            };
        }

        /// <summary>
        /// Same lookup as ProvideValue, for use from code instead of XAML. Both share the one
        /// cache.
        /// </summary>
        public static CustomStreamImageSource GetStreamForResource(string source)
        {
            if (source == null)
            {
                return null;
            }

            //Forzamos que el memoryStream solo se cree una vez, asi se evita un problema de stask overflow cuando se cambia el idioma de la app, con un update se soluciono este problema,
            //pero se sigue usando este metodo por si en un futuro se mete el codigo en un nuget que puede ser actualizado sin cambiar de solucion.
            if (!resourceBytesCache.ContainsKey(source))
            {
                if (sourceAssembly == null)
                {
                    var getCallingAssemblyMethod = typeof(Assembly).GetTypeInfo().GetDeclaredMethod("GetCallingAssembly");
                    if (getCallingAssemblyMethod != null)
                    {
                        sourceAssembly = (Assembly)getCallingAssemblyMethod.Invoke(null, new object[0]);
                    }
                    else
                    {
                        return null;
                    }
                }
                using Stream stream = sourceAssembly.GetManifestResourceStream(source);
                resourceBytesCache.Add(source, stream.ToByteArray());
            }

            return new CustomStreamImageSource()
            {
                Key = source,
                Stream = token => Task.FromResult((Stream)new MemoryStream(resourceBytesCache[source]))
            };
        }
    }
}
