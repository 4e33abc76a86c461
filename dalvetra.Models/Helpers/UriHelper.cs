using System;

namespace dalvetra.Helpers
{
    public static class UriHelper
    {
        /// <summary>
        /// Only absolute http and https addresses count as a product source.
        /// </summary>
        public static bool CheckValidUri(string uri)
        {
            return Uri.TryCreate(uri, UriKind.Absolute, out Uri result) &&
                (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps);
        }
    }
}
