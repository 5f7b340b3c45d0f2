// Stand-in for Xamarin.Forms' Android activity (Xamarin.Forms.Platform.Android): LoadApplication
// shows the app on the text-mode device instead of on Android views.
using System;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));

            TextDevice.Current.Load(application);
        }
    }
}
