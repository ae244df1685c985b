// Stands in for Android.OS.Bundle: the saved state an activity gets (null on a fresh start).
namespace Android.OS
{
    public class Bundle
    {
    }
}
