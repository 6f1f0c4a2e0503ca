// Stand-in for Android.Runtime (Mono.Android): AndroidEnvironment.UnhandledExceptionRaiser, raised for
// an exception that escapes an activity's lifecycle call on the main thread; GeneratedEnumAttribute;
// ResourceIdManager (the Resource designers call it).
using System;

namespace Android.Runtime
{
    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) { Exception = e; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>Offers an unhandled exception to the handlers; true when one of them handled it.</summary>
        public static bool RaiseThrowable(Exception e)
        {
            var args = new RaiseThrowableEventArgs(e);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        /// <summary>Mono.Android rewrites library resource ids here; this build has no library resources to merge.</summary>
        public static void UpdateIdValues() { }
    }
}
