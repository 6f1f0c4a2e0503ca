// Stand-in for Xamarin.Forms.Xaml's markup extensions and XAML attributes: IMarkupExtension and the
// value-provider services, Binding, StaticResource, DynamicResource (looked up once, as static),
// x:Static, x:Type, x:Reference, x:Null, OnPlatform, OnIdiom (extension and element forms),
// DataTemplate; XamlCompilation/XamlFilePath attributes and XamlParseException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    [Flags] public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        /// <summary>
        /// Xamarin.Forms marks filePath with CallerFilePath so the compiler fills in the source
        /// path; in this stub it stays empty unless passed explicitly.
        /// </summary>
        public XamlFilePathAttribute(string filePath = "") { FilePath = filePath; }
        public string FilePath { get; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, IXmlLineInfo lineInfo = null, Exception innerException = null)
            : base(lineInfo != null && lineInfo.HasLineInfo() ? $"Position {lineInfo.LineNumber}:{lineInfo.LinePosition}. {message}" : message, innerException)
        { XmlInfo = lineInfo; }
        public IXmlLineInfo XmlInfo { get; }
    }

    public interface IMarkupExtension { object ProvideValue(IServiceProvider serviceProvider); }
    public interface IMarkupExtension<out T> : IMarkupExtension { new T ProvideValue(IServiceProvider serviceProvider); }

    public interface IProvideValueTarget { object TargetObject { get; } object TargetProperty { get; } }
    public interface IRootObjectProvider { object RootObject { get; } }
    public interface IXamlTypeResolver { Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null); bool TryResolve(string qualifiedTypeName, out Type type); }
    public interface IReferenceProvider { object FindByName(string name); }
    public interface IXmlLineInfoProvider { IXmlLineInfo XmlLineInfo { get; } }
    /// <summary>The stand-in's resource lookup: the element's own resources and those of its parents, then the application's.</summary>
    public interface IResourceLookup { bool TryGetResource(string key, out object value); }

    static class Services
    {
        public static T Get<T>(IServiceProvider sp) where T : class => sp?.GetService(typeof(T)) as T
            ?? throw new XamlParseException($"{typeof(T).Name} is not available here", (sp?.GetService(typeof(IXmlLineInfoProvider)) as IXmlLineInfoProvider)?.XmlLineInfo);
        public static IXmlLineInfo Line(IServiceProvider sp) => (sp?.GetService(typeof(IXmlLineInfoProvider)) as IXmlLineInfoProvider)?.XmlLineInfo;
    }

    [ContentProperty("Path")]
    public sealed class BindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = Binding.SelfPath;
        public BindingMode Mode { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }
        public object Source { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }
        public string UpdateSourceEventName { get; set; }
        /// <summary>
        /// UpdateSourceEventName is not passed on to the Binding in this stub, unlike
        /// Xamarin.Forms, which sets it on the Binding along with TargetNullValue and
        /// FallbackValue.
        /// </summary>
        public BindingBase ProvideValue(IServiceProvider serviceProvider) =>
            new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source) { TargetNullValue = TargetNullValue, FallbackValue = FallbackValue };
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty("Key")]
    public sealed class StaticResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null) throw new XamlParseException("StaticResource: you must specify a key", Services.Line(serviceProvider));
            if (serviceProvider?.GetService(typeof(IResourceLookup)) is IResourceLookup l && l.TryGetResource(Key, out var v)) return v;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(Key, out v)) return v;
            throw new XamlParseException($"StaticResource not found for key {Key}", Services.Line(serviceProvider));
        }
    }

    [ContentProperty("Key")]
    public sealed class DynamicResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }
        /// <summary>
        /// Xamarin.Forms instead returns a DynamicResource for the key, so the target property
        /// follows later changes to that resource; this stub reads the value once and throws on a
        /// missing key as StaticResource does.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider) => new StaticResourceExtension { Key = Key }.ProvideValue(serviceProvider);
    }

    [ContentProperty("Member")]
    public sealed class StaticExtension : IMarkupExtension
    {
        public string Member { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            int dot = Member?.LastIndexOf('.') ?? -1;
            if (dot < 0) throw new XamlParseException("Syntax for x:Static is [Member=][prefix:]typeName.staticMemberName", Services.Line(serviceProvider));
            var type = Services.Get<IXamlTypeResolver>(serviceProvider).Resolve(Member.Substring(0, dot), serviceProvider);
            var name = Member.Substring(dot + 1);
            const BindingFlags f = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var field = type.GetField(name, f);
            if (field != null) return field.GetValue(null);
            var prop = type.GetProperty(name, f);
            if (prop != null) return prop.GetValue(null);
            throw new XamlParseException($"No static member found for {Member}", Services.Line(serviceProvider));
        }
    }

    [ContentProperty("TypeName")]
    public sealed class TypeExtension : IMarkupExtension<Type>
    {
        public string TypeName { get; set; }
        public Type ProvideValue(IServiceProvider serviceProvider) => Services.Get<IXamlTypeResolver>(serviceProvider).Resolve(TypeName, serviceProvider);
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty("Name")]
    public sealed class ReferenceExtension : IMarkupExtension
    {
        public string Name { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider) =>
            Services.Get<IReferenceProvider>(serviceProvider).FindByName(Name)
            ?? throw new XamlParseException($"Can not find the object referenced by `{Name}`", Services.Line(serviceProvider));
    }

    public sealed class NullExtension : IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider) => null;
    }

    [ContentProperty("TypeName")]
    public sealed class DataTemplateExtension : IMarkupExtension<DataTemplate>
    {
        public string TypeName { get; set; }
        public DataTemplate ProvideValue(IServiceProvider serviceProvider) => new DataTemplate(Services.Get<IXamlTypeResolver>(serviceProvider).Resolve(TypeName, serviceProvider));
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}

namespace Xamarin.Forms
{
    using Xamarin.Forms.Xaml;

    /// <summary>{OnPlatform Android=..., iOS=..., Default=...}: the value for Device.RuntimePlatform.</summary>
    public sealed class OnPlatformExtension : IMarkupExtension
    {
        public object Default { get; set; }
        public object Android { get; set; }
        public object iOS { get; set; }
        public object UWP { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // In this stub any platform other than Android and iOS falls to the UWP value, while
            // Xamarin.Forms matches UWP by its own name and has properties for further platforms.
            var v = Device.RuntimePlatform == Device.Android ? Android ?? Default : Device.RuntimePlatform == Device.iOS ? iOS ?? Default : UWP ?? Default;
            // The converter gets typeof(object) as its target type in this stub, where
            // Xamarin.Forms passes the type of the target property.
            return Converter != null ? Converter.Convert(v, typeof(object), ConverterParameter, System.Globalization.CultureInfo.CurrentUICulture) : v;
        }
    }

    /// <summary>{OnIdiom Phone=..., Tablet=..., Default=...}: the value for Device.Idiom.</summary>
    public sealed class OnIdiomExtension : IMarkupExtension
    {
        public object Default { get; set; }
        public object Phone { get; set; }
        public object Tablet { get; set; }
        public object Desktop { get; set; }
        public object TV { get; set; }
        public object Watch { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var v = (Device.Idiom switch { TargetIdiom.Phone => Phone, TargetIdiom.Tablet => Tablet, TargetIdiom.Desktop => Desktop, TargetIdiom.TV => TV, TargetIdiom.Watch => Watch, _ => null }) ?? Default;
            return Converter != null ? Converter.Convert(v, typeof(object), ConverterParameter, System.Globalization.CultureInfo.CurrentUICulture) : v;
        }
    }

    [ContentProperty("Value")]
    public sealed class On
    {
        public IList<string> Platform { get; set; }
        public object Value { get; set; }
    }

    /// <summary>Element form &lt;OnPlatform x:TypeArguments="T"&gt;&lt;On Platform="Android" Value="..."/&gt;.</summary>
    [ContentProperty("Platforms")]
    public class OnPlatform<T> : IMarkupExtension
    {
        public T Default { get; set; }
        public IList<On> Platforms { get; } = new List<On>();
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            var on = Platforms.FirstOrDefault(p => p.Platform?.Contains(Device.RuntimePlatform) == true);
            if (on == null) return Default;
            return Conversion.TryTo(on.Value, typeof(T), out var v) ? v : on.Value;   // the target property converts it, or refuses it
        }
        public static implicit operator T(OnPlatform<T> onPlatform) => (T)((IMarkupExtension)onPlatform).ProvideValue(null);
    }

    /// <summary>Element form &lt;OnIdiom x:TypeArguments="T" Phone="..." Tablet="..."/&gt;.</summary>
    public class OnIdiom<T> : IMarkupExtension
    {
        public T Phone { get; set; }
        public T Tablet { get; set; }
        public T Desktop { get; set; }
        public T TV { get; set; }
        public T Watch { get; set; }
        public T Default { get; set; }
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => (T)this;
        public static implicit operator T(OnIdiom<T> o) => Device.Idiom switch
        {
            TargetIdiom.Phone => o.Phone, TargetIdiom.Tablet => o.Tablet, TargetIdiom.Desktop => o.Desktop, TargetIdiom.TV => o.TV, TargetIdiom.Watch => o.Watch, _ => o.Default
        };
    }
}
