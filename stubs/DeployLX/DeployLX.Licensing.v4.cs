// Stand-in for the third-party DeployLX Licensing v4 library, which no registry serves: only the
// members that NorrozaLicenseManager calls. It always refuses: Validate throws, no licence is
// ever handed out, and nothing turns it on.
using System;
using System.ComponentModel;

namespace DeployLX.Licensing.v4
{
    public class LicenseValidationRequestInfo
    {
        public bool DontShowForms { get; set; }
    }

    public sealed class SecureLicense : IDisposable
    {
        private SecureLicense() {}

        public bool IsTrial { get { return false; } }

        public bool IsActivated { get { return false; } }

        public void ClearSerialNumbersAndActivationData(bool clearAll) {}

        public void Dispose() {}
    }

    public static class SecureLicenseManager
    {
        public static SecureLicense Validate(object instance, Type type, LicenseValidationRequestInfo info)
        {
            throw new LicenseException(instance.GetType(), instance, "No valid license was found for " + instance.GetType().FullName + ".");
        }

        public static void Deactivate(SecureLicense license, object instance, object serverAddress, object serialNumber, out string[] errors)
        {
            throw new LicenseException(instance.GetType(), instance, "No license to deactivate.");
        }

        public static void ResetCacheForLicense(SecureLicense license) {}
    }
}
