// Part of the stand-in for Xamarin.Essentials (package Xamarin.Essentials): the phone's own storage
// is a folder of this machine, the setting DEVICE_DATA_DIR, or else "dalvetra-device" under the
// user's local application data. It is read at each use, so a change of the setting takes effect
// at once.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    internal static class DeviceFolder
    {
        private const string FolderVariable = "DEVICE_DATA_DIR";

        public static string Path
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable(FolderVariable);
                if (!string.IsNullOrWhiteSpace(folder))
                {
                    return folder;
                }

                var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (string.IsNullOrEmpty(local))
                {
                    local = System.IO.Path.GetTempPath();
                }
                return System.IO.Path.Combine(local, "dalvetra-device");
            }
        }
    }
}
