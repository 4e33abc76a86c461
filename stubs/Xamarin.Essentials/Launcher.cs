// Stand-in for Xamarin.Essentials' Launcher (package Xamarin.Essentials). There is no browser
// here, so the address that the phone would open is printed: "OPEN: <address>".
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentNullException(nameof(uri));
            }

            Console.Out.WriteLine("OPEN: " + uri.Trim());
            return Task.CompletedTask;
        }
    }
}
