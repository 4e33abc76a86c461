// Stand-in for Microsoft.AppCenter.Crashes (package Microsoft.AppCenter.Crashes).
// The app only names the service when it starts AppCenter; it reports no error.
namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
    }
}
