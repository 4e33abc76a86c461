// Stand-in for Microsoft.AppCenter's AppCenter class (package Microsoft.AppCenter).
// Nothing is sent anywhere: Start only notes the secret and the services it was given.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly List<Type> startedServices = new List<Type>();
        private static string secret;

        public static void Start(string appSecret, params Type[] services)
        {
            secret = appSecret;
            foreach (var service in services ?? new Type[0])
            {
                if (service != null && !startedServices.Contains(service))
                {
                    startedServices.Add(service);
                }
            }
        }
    }
}
