using System;

namespace LannoBex.Common.Contants
{
    /// <summary>
    /// Fixed identities: the product and the licence states kept (encrypted) in the registry.
    /// </summary>
    public static class GuidConstants
    {
        /// <summary>
        /// Stored licence states are compared with these values, so changing one leaves existing
        /// registry entries unmatched.
        /// </summary>
        public static readonly Guid ProductGuid = Guid.Parse("07d986b1-1d7a-4ec7-bfde-5cbb0aa25695");
        public static readonly Guid LicenseAlive = Guid.Parse("7d7e25b6-32fc-4664-acf7-ac6420d1d853");
        public static readonly Guid LicenseIsExpired = Guid.Parse("e891a6f7-f75a-46ef-97f6-4b6aa7b87708");
        public static readonly Guid LicenseKeyIsNotEqual = Guid.Parse("7b5608f3-bc1c-4663-9693-873cc6a1ec6d");
        public static readonly Guid LicenseIsExceededQuota = Guid.Parse("278de983-6b9b-442a-bcf2-b97260a2cc97");
        public static readonly Guid LicenseExceededAll = Guid.Parse("290b9508-dfcc-43ab-af38-767bd93e7479");
    }
}
