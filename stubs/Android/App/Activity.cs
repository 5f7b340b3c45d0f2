// Stand-in for Android's Activity (Android.App): the launcher creates the MainLauncher activity
// and calls its OnCreate, as Android does when the app starts.
namespace Android.App
{
    public class Activity
    {
        protected virtual void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
        }

        internal void PerformCreate(global::Android.OS.Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }
    }
}
