// Stand-in for LogicNP CryptoLicensing (not served here). No licence can be verified without the
// vendor's validation scheme, so every code is refused: Status is never Valid and no feature is present.
using System;

namespace LogicNP.CryptoLicensing
{
    public enum LicenseStatus
    {
        Valid = 0,
        OK = Valid,
        NotValidated = 1,
        InvalidSignature = 2
    }

    public enum LicenseFeatures
    {
        Feature6 = 6,
        Feature9 = 9
    }

    public class CryptoLicense : IDisposable
    {
        public CryptoLicense(string licenseCode, string validationKey)
        {
            LicenseCode = licenseCode;
            Status = string.IsNullOrEmpty(licenseCode) ? LicenseStatus.NotValidated : LicenseStatus.InvalidSignature;
        }

        public string LicenseCode { get; private set; }

        public LicenseStatus Status { get; private set; }

        // The limits below come from a verified licence only; an unverified one grants none.
        public bool HasNumberOfUsers { get { return true; } }

        public int NumberOfUsers { get { return 0; } }

        public bool HasMaxUsageDays { get { return false; } }

        public int MaxUsageDays { get { return 0; } }

        public int RemainingUsageDays { get { return 0; } }

        public bool HasDateExpires { get { return false; } }

        public DateTime DateExpires { get { return DateTime.MinValue; } }

        public bool IsEvaluationLicense()
        {
            return false;
        }

        public bool IsFeaturePresent(Enum feature, bool featureIsIndex = false)
        {
            return Status == LicenseStatus.Valid;
        }

        public void Dispose()
        {
        }
    }
}
