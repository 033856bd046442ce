// Stand-in for Android's resource id manager, which the Android head's Resource designer files call.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// Android maps the ids of the resource designer here; a console has no resources to map.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
