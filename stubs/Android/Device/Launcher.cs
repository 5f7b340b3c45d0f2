// Stand-in for Android's start of an app: finds the activity marked [Activity(MainLauncher =
// true)] and runs its OnCreate on the device's main thread, then either reads line commands
// (Main: a terminal or a piped file) or hands the device to the caller (Start: tests).
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms.Platform.Android
{
    public static class Launcher
    {
        public static TextDevice Start(Assembly head)
        {
            if (TextDevice.Current != null)
                throw new DeviceException("The app runs once in a process: Xamarin.Forms' state is global.");
            var activityType = head.GetTypes().FirstOrDefault(t =>
                typeof(global::Android.App.Activity).IsAssignableFrom(t) &&
                t.GetCustomAttribute<global::Android.App.ActivityAttribute>()?.MainLauncher == true);
            if (activityType == null)
                throw new DeviceException($"{head.GetName().Name} has no [Activity(MainLauncher = true)].");

            var device = TextDevice.Current = new TextDevice();
            device.Loop.Invoke(() =>
            {
                var activity = (global::Android.App.Activity)Activator.CreateInstance(activityType);
                activity.PerformCreate(null);
                device.Application?.SendStart();
            });
            device.WaitIdle();
            return device;
        }

        public static int Main(string[] args)
        {
            var device = Start(Assembly.GetEntryAssembly());
            Console.Write(device.Run("screen"));
            string line;
            while (!device.Closed && (line = Prompt()) != null)
            {
                if (Console.IsInputRedirected)
                    Console.WriteLine("> " + line);
                Console.Write(device.Run(line));
            }
            return 0;
        }

        static string Prompt()
        {
            if (!Console.IsInputRedirected)
                Console.Write("> ");
            return Console.ReadLine();
        }
    }
}
