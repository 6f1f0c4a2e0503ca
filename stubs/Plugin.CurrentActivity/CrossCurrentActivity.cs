// Stand-in for Plugin.CurrentActivity: CrossCurrentActivity.Current.Init(activity, bundle) records the
// activity that the plugin hands to libraries as the current one.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; }
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; private set; }
            public void Init(Activity activity, Bundle bundle) => Activity = activity;
        }
    }
}
