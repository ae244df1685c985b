// Stands in for Android.Runtime: the resource-id fix-up that generated Resource classes call.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // On a device this patches resource ids of library projects; here the ids are final.
        public static void UpdateIdValues() { }
    }
}
