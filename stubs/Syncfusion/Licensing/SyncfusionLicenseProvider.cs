// Stand-in for Syncfusion.Licensing (not served here): keeps the registered key; no key is valid,
// so the controls run as the real ones do without a licence (they still work).
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static string LicenseKey { get; private set; }

        public static bool IsLicensed => false;

        public static void RegisterLicense(string licenseKey)
        {
            LicenseKey = licenseKey;
        }
    }
}
