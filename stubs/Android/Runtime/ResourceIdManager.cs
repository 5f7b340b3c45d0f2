// Stand-in for Xamarin.Android's ResourceIdManager (Android.Runtime): the generated Resource
// classes call it; there are no library resource ids to update here.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
