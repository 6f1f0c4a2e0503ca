// Stand-in for what the phone's OS does to start an Android app (there is no Main in an Android head):
// compiled into the head by Mono.Android.targets, it hands the head's assembly to the launcher, which
// starts its [Activity(MainLauncher = true)] and keeps the app running until it ends or Ctrl+C.
static class AndroidMain
{
    static int Main() => AndroidHost.Launcher.Run(typeof(AndroidMain).Assembly);
}
