// Stand-in for Microsoft.AppCenter.Analytics (package Microsoft.AppCenter.Analytics).
// The app only names the service when it starts AppCenter; it tracks no event.
namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}
