// Stand-in for Xamarin.Essentials' Browser: there is no browser on the text-mode device, so the
// address that the app opens is written to the console, where the device shows it.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            return OpenAsync(new Uri(uri));
        }

        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"[browser] {uri.AbsoluteUri}");
            return Task.CompletedTask;
        }
    }
}
