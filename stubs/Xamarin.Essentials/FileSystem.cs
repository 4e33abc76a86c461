// Stand-in for Xamarin.Essentials' FileSystem (package Xamarin.Essentials): the app's own data
// folder on the phone, here the device folder (see DeviceFolder), made when first asked for.
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var folder = DeviceFolder.Path;
                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }
}
