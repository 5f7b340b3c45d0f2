// Stand-in for Android's [Activity] attribute (Android.App): the launcher looks for the activity
// marked MainLauncher = true; the other values are kept as the head declares them.
using System;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public global::Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }
}
