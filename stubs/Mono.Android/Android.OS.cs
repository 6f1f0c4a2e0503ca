// Stand-in for Android.OS (Mono.Android): Bundle, Build.VERSION.SdkInt and StrictMode's VM policy.
using System.Collections.Generic;

namespace Android.OS
{
    /// <summary>
    /// Bundle holds parcelables by key in memory. SdkInt is fixed at R (API 30) on any machine.
    /// SetVmPolicy stores the policy without enforcing it.
    /// </summary>
    public static class Environment
    {
        public static readonly string DirectoryPictures = "Pictures";
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, Java.Lang.Object> values = new Dictionary<string, Java.Lang.Object>();
        public Java.Lang.Object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        public void PutParcelable(string key, Java.Lang.Object value) => values[key] = value;
    }

    public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The API level of the phone this stand-in plays.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }

    public static class StrictMode
    {
        public static VmPolicy CurrentVmPolicy { get; private set; }
        public static void SetVmPolicy(VmPolicy policy) => CurrentVmPolicy = policy;

        public sealed class VmPolicy : Java.Lang.Object
        {
            public bool DeathOnFileUriExposure { get; private set; }

            public sealed class Builder : Java.Lang.Object
            {
                bool death;
                public Builder PenaltyDeathOnFileUriExposure() { death = true; return this; }
                public VmPolicy Build() => new VmPolicy { DeathOnFileUriExposure = death };
            }
        }
    }
}
