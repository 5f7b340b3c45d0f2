// Stand-in for the Android runtime starting the app: a .NET program needs its Main in its own
// assembly, so the Android head compiles this file (linked from stubs/Android) and it hands over
// to the stand-in's launcher, which starts the [Activity(MainLauncher = true)] activity.
static class AndroidProgram
{
    static int Main(string[] args) => Xamarin.Forms.Platform.Android.Launcher.Main(args);
}
