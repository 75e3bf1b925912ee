// Stand-in for Android.Runtime of the Xamarin.Android binding: the interface of Java peers.
namespace Android.Runtime
{
    /// <summary>
    /// Marks an object that has a Java peer on Android.
    /// </summary>
    public interface IJavaObject
    {
    }
}
