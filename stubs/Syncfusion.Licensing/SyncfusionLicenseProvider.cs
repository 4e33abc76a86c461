// Stand-in for Syncfusion.Licensing's SyncfusionLicenseProvider (package Syncfusion.Licensing).
// It holds the key it is given and makes none; there is no Syncfusion control here to license.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static string LicenseKey { get; private set; }

        public static void RegisterLicense(string key)
        {
            LicenseKey = key;
        }
    }
}
