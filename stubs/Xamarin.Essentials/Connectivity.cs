// Stand-in for Xamarin.Essentials' Connectivity (package Xamarin.Essentials): the phone's network
// state. This machine counts as fully online unless NetworkAccess is set otherwise (tests do).
namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }
}
