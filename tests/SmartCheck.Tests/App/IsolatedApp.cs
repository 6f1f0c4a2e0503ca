// The app's own assemblies (SmartCheck, weldeLix and the stand-ins) loaded anew in their own load context,
// so that a job that sets the process-wide singletons once (DataSyncManager can be configured only once)
// runs on fresh ones, apart from the other tests of this process.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading.Tasks;

namespace SmartCheck.Tests.App
{
    /// <summary>
    /// Each instance loads the app's assemblies again, which gives each job fresh static state.
    /// </summary>
    public sealed class IsolatedApp : AssemblyLoadContext
    {
        /// <summary>
        /// Only these names are loaded from the test output folder into this context. Every other
        /// name falls back to the default context, so its types stay shared with the tests.
        /// </summary>
        static readonly string[] Own = { "SmartCheck", "weldeLix", "weldeLix.Droid", "SQLite-net", "Mono.Android", "Xamarin.Forms", "Xamarin.Essentials",
            "AsyncAwaitBestPractices", "Plugin.Media", "Plugin.DeviceInfo", "Rg.Plugins.Popup", "FFImageLoading.Forms", "SignaturePad.Forms", "ZXing.Net.Mobile.Forms",
            "SmartCheck.Android", "Xamarin.Forms.Platform.Android", "Plugin.CurrentActivity" };

        public Assembly SmartCheck { get; }

        public IsolatedApp() : base("SmartCheck app")
        {
            // Loading SmartCheck pulls in the names it references through Load.
            SmartCheck = LoadFromAssemblyName(new AssemblyName("SmartCheck"));
            LoadFromAssemblyName(new AssemblyName("weldeLix.Droid"));
        }

        /// <summary>
        /// Returning null hands the name to the default context.
        /// </summary>
        protected override Assembly Load(AssemblyName name) =>
            Array.IndexOf(Own, name.Name) >= 0 ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;

        /// <summary>Awaits a static or instance async method of a type of the app, by name.</summary>
        public Task Call(string type, string method, object target = null) =>
            (Task)SmartCheck.GetType(type, true).GetMethod(method).Invoke(target, null);

        /// <summary>
        /// The type needs a public parameterless constructor.
        /// </summary>
        public object New(string type) => Activator.CreateInstance(SmartCheck.GetType(type, true));
    }
}
