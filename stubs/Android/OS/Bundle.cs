// Stand-in for Android's Bundle (Android.OS): the saved state of an activity; the app starts
// fresh here, so the launcher passes null as Android does on a first start.
namespace Android.OS
{
    public class Bundle
    {
    }
}
