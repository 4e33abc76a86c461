// Stand-in for the Realm SDK's AppException, the error that the App Services server sends back
// (sign-in refused, name taken, user not found, a bad query). Status and message as the server
// would give them.
using System;
using System.Net;

namespace Realms.Sync.Exceptions
{
    public class AppException : Exception
    {
        public AppException(string message, HttpStatusCode? statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode? StatusCode { get; }
    }
}
