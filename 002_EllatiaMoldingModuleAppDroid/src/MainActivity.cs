/*
 * Launcher activity for Android. On creation it starts Xamarin.Forms and loads the shared App. The
 * listed configuration changes are handled without restarting the activity.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Ellatia.MoldingModule.App.Droid
{
    [Activity(Label = "Ellatia.MoldingModule.App", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Xamarin.Forms has to be initialised before App is constructed.
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
