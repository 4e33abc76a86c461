// Stand-in for Plugin.Media's CrossMedia (package Xam.Plugin.Media).
// The app only initializes it at start; photos come from Xamarin.Essentials' MediaPicker.
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new ConsoleMedia();
    }

    internal class ConsoleMedia : IMedia
    {
        private bool initialized;

        public System.Threading.Tasks.Task<bool> Initialize()
        {
            // There is no camera or gallery to connect to, so initializing always succeeds.
            initialized = true;
            return System.Threading.Tasks.Task.FromResult(initialized);
        }
    }
}
