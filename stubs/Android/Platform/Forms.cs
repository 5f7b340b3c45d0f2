// Stand-in for Xamarin.Forms' Android start (Xamarin.Forms.Forms.Init): puts the text-mode
// device's platform services under Xamarin.Forms' core, as the Android platform puts its own.
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new TextPlatformServices(TextDevice.Current.Loop);
            Device.Info = new TextDeviceInfo();
            Device.SetIdiom(TargetIdiom.Tablet);
            DependencyService.Register<ISystemResourcesProvider, TextSystemResourcesProvider>();
            IsInitialized = true;
        }
    }
}
