// Stand-in for Microsoft.AppCenter's AppCenter class (package Microsoft.AppCenter).
// Nothing is sent anywhere: there is no AppCenter service here, so Start does nothing.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}
