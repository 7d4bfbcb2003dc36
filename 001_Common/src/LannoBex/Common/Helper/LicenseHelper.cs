/*
 * Decides whether the product license is usable and records the outcome in the registry.
 * CheckAndUpdateLicenseStatus reads the encrypted license file through GetLicenseInfo and
 * classifies it with GetLicenseStatusGuid. That method uses the extension checks on the end date,
 * the hashed domain SID and the count of directory users from GetClientQuota. The encrypted status
 * GUID is then stored in the registry value Status, and IsLicenseAlive reads only that value, so
 * it reflects the last CheckAndUpdateLicenseStatus call. The directory lookups cache their results
 * in SharedMemory under fixed keys, and on an exception they log to the global error log and
 * return an empty string or zero.
 */
using LannoBex.Common.Business;
using LannoBex.Common.Contants;
using LannoBex.Common.Item;
using System;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using ActiveDirectory = System.DirectoryServices.ActiveDirectory;
using System.Diagnostics;
using System.Security.Principal;

namespace LannoBex.Common.Helper
{
    /// <summary>
    /// Each check returns false for a null license, so these methods alone never report a missing
    /// license as expired, over quota or mismatched.
    /// </summary>
    public static class LicenseHelperExtensions
    {
        /// <summary>
        ///Is License Expire
        /// </summary>
        /// <param name="lic"></param>
        /// <returns></returns>
        public static bool IsExpire(this LicenseInfoItem lic)
        {
            if (lic == null)
            {
                return false;
            }
            // The end date is compared with the current UTC time, so an end date exactly equal to
            // now does not count as expired.
            return lic.LicenseEndDate < DateTime.UtcNow;
        }

        /// <summary>
        ///  Is Exceeded the largest quota of use
        /// </summary>
        /// <param name="lic"></param>
        /// <returns></returns>
        public static bool IsExceededQuata(this LicenseInfoItem lic)
        {
            if (lic == null)
            {
                return false;
            }

            // GetClientQuota returns 0 after a directory failure, and 0 can never exceed the limit
            // below.
            int psQuota = LicenseHelper.GetClientQuota();
            // The limit allows 30 percent over the licensed count, and the cast truncates:
            // ClientQuata 7 gives 9.1, so 9, and 100 gives 130.
            int maxQuota = (int)(lic.ClientQuata * 1.3);

            return psQuota > maxQuota;
        }

        /// <summary>
        ///  License Key Is Not Equal
        /// </summary>
        /// <param name="lic"></param>
        /// <returns></returns>
        public static bool IsKeyNotEqual(this LicenseInfoItem lic)
        {
            if (lic == null)
            {
                return false;
            }
            // The stored key has to equal the hash of the domain SID of the computer this runs on,
            // so a license file taken to another domain reports a mismatch.
            if ((LicenseHelper.GetDomainSID().ToHash("")) != lic.LicenseKey)
            {
                return true;
            }
            return false;
        }
    }
    public class LicenseHelper
    {
        /// <summary>
        /// Get License Info by json
        /// </summary>
        /// <returns></returns>
        public static LicenseInfoItem GetLicenseInfo()
        {
            LicenseInfoItem licenseInfoItem = null;
            // Returns null when the license file is absent, and callers treat null as having no
            // license.
            if (PathConstants.LicenseJson.IsExists())
            {
                // The file holds encrypted text, so it is decrypted before the JSON is
                // deserialized.
                var encryptbody = FileHelper.Instance.ReadAllText(PathConstants.LicenseJson).ToDecrypt();
                return JsonHelper.Instance.DeserizalizeObject<LicenseInfoItem>(encryptbody);
            }
            return licenseInfoItem;
        }

        /// <summary>
        /// Get Computer Domain
        /// </summary>
        /// <returns></returns>
        public static string GetDomain()
        {
            try
            {
                string key = "GetDomain";
                // A nonempty value cached under this key skips the directory query. An empty
                // result is never cached, so later calls retry the query.
                var domain = SharedMemory.Get<string>(key);
                if (domain.IsNullOrEmpty())
                {
                    string computerDomain = ActiveDirectory.Domain.GetComputerDomain().Name;
                    if (!computerDomain.IsNullOrEmpty())
                    {
                        SharedMemory.AddOrUpdate(key, computerDomain);
                    }
                    domain = computerDomain;
                }
                return domain;
            }
            catch (Exception ex)
            {
                var _FileLog = new FileLogHelper(PathConstants.GlobalErrorLog);
                _FileLog.WriteLog($"LicenseHelper-GetDomain exception:{ex.Message}", SharedMemory.VerboseLogEnabled == 1, EventLogEntryType.Error, SharedConstants.EventId_Error);
                // Failures, for example on a computer not joined to a domain, are logged and
                // return an empty string instead of throwing.
                return string.Empty;
            }
        }

        /// <summary>
        /// Get Computer DomainSID
        /// </summary>
        /// <returns></returns>
        public static string GetDomainSID()
        {
            try
            {
                string key = "GetDomainSID";
                var domainsid = SharedMemory.Get<string>(key);
                if (domainsid.IsNullOrEmpty())
                {
                    string computerDomain = ActiveDirectory.Domain.GetComputerDomain().Name;

                    // Binds to the domain root object over LDAP, whose objectSID attribute holds
                    // the domain SID as bytes, and SecurityIdentifier turns those bytes into the
                    // textual S-1-... form.
                    DirectoryEntry entry = new DirectoryEntry("LDAP://" + computerDomain);
                    var domainSID = Convert.ToString(new SecurityIdentifier(((byte[])entry.Properties["objectSID"].Value), 0).Value);

                    if (!domainSID.IsNullOrEmpty())
                    {
                        SharedMemory.AddOrUpdate(key, domainSID);
                    }
                    domainsid = domainSID;
                }
                return domainsid;
            }
            catch (Exception ex)
            {
                var _FileLog = new FileLogHelper(PathConstants.GlobalErrorLog);
                _FileLog.WriteLog($"LicenseHelper-GetDomainSID exception:{ex.Message}", SharedMemory.VerboseLogEnabled == 1, EventLogEntryType.Error, SharedConstants.EventId_Error);
                return string.Empty;
            }
        }

        /// <summary>
        /// Get Exchange PerUserMailbox Quota
        /// </summary>
        /// <returns></returns>
        public static int GetClientQuota()
        {
            try
            {
                string key = "GetClientQuota";
                var totalers = SharedMemory.Get<int>(key);
                // Zero means nothing is cached, so a real count of zero is stored but still
                // triggers a fresh query on the next call.
                if (totalers == 0)
                {
                    string rootDomain = ActiveDirectory.Domain.GetComputerDomain().Name;
                    using (DirectoryEntry directoryEntry = new DirectoryEntry($"LDAP://{rootDomain}"))
                    {
                        // The filter keeps user objects whose msExchRecipientTypeDetails and
                        // userAccountControl equal the listed values. A nonzero PageSize makes the
                        // search paged, so results beyond the server's per-query size limit are
                        // still counted.
                        using (DirectorySearcher searcher = new DirectorySearcher(directoryEntry)
                        {
                            Filter = "(&(objectCategory=User)(msExchRecipientTypeDetails=1)(userAccountControl=512))",
                            PageSize = int.MaxValue
                        })
                        {
                            int count = 0;
                            using (var results = searcher.FindAll())
                            {
                                if (results != null)
                                {
                                    count = results.Count;
                                }

                                totalers = count;
                                SharedMemory.AddOrUpdate(key, totalers);
                            }
                        }
                    }
                }
                return totalers;
            }
            catch (Exception ex)
            {
                var _FileLog = new FileLogHelper(PathConstants.GlobalErrorLog);
                _FileLog.WriteLog($"LicenseHelper-GetClientQuota exception:{ex.Message}", SharedMemory.VerboseLogEnabled == 1, EventLogEntryType.Error, SharedConstants.EventId_Error);
                // Returning zero on failure makes IsExceededQuata report no excess.
                return 0;
            }
        }

        /// <summary>
        /// Set License Status To Registry
        /// </summary>
        public static void SetLicenseStatusToRegistry(LicenseInfoItem licenseInfo)
        {
            if (licenseInfo == null)
            {
                // With no license, the Status value is removed rather than left holding an old
                // status.
                RegistryHelper.Instance.DeleteValue("Status");
                return;
            }
            // Status already holds the encrypted GUID string set by CheckAndUpdateLicenseStatus,
            // and it is written as it is.
            RegistryHelper.Instance.SetValue<string>("Status", licenseInfo.Status);
        }

        /// <summary>
        /// Get License Status From Registry
        /// </summary>
        public static Guid GetLicenseStatusFromRegistry()
        {
            var (IsSuccess, Result) = RegistryHelper.Instance.GetValue<string>("Status");
            if (IsSuccess)
            {
                // Reverses the encryption done in CheckAndUpdateLicenseStatus. A failed read gives
                // Guid.Empty, which IsLicenseAlive treats as not alive.
                return Result.ToDecrypt().ToGuid();
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Get License Status Guid
        /// </summary>
        /// <param name="licenseInfo"></param>
        /// <param name="checkQuota"></param>
        /// <returns></returns>
        public static Guid GetLicenseStatusGuid(LicenseInfoItem licenseInfo, bool checkQuota)
        {
            // Checked first, so a license that is both expired and bound to another domain gets
            // its own status ahead of the quota check.
            if (licenseInfo.IsExpire() && licenseInfo.IsKeyNotEqual())
            {
                return GuidConstants.LicenseExceededAll;
            }
            // The order of the checks sets precedence: over quota beats expired, and expired beats
            // key mismatch. A null license passes every check and yields LicenseAlive, because
            // each extension returns false for null.
            if (checkQuota && licenseInfo.IsExceededQuata())
            {
                return GuidConstants.LicenseIsExceededQuota;
            }
            else if (licenseInfo.IsExpire())
            {
                return GuidConstants.LicenseIsExpired;
            }
            else if (licenseInfo.IsKeyNotEqual())
            {
                return GuidConstants.LicenseKeyIsNotEqual;
            }
            return GuidConstants.LicenseAlive;
        }

        public static bool IsLicenseAlive()
        {
            // Touches only the registry, with no file or directory access, so the result is
            // whatever the last CheckAndUpdateLicenseStatus run stored.
            return LicenseHelper.GetLicenseStatusFromRegistry() == GuidConstants.LicenseAlive;
        }
        public static LicenseInfoItem CheckAndUpdateLicenseStatus()
        {
            var licenseInfo = LicenseHelper.GetLicenseInfo();
            if (licenseInfo == null)
            {
                SetLicenseStatusToRegistry(licenseInfo);
            }
            else
            {
                var licstatus = LicenseHelper.GetLicenseStatusGuid(licenseInfo, true);
                // The status GUID is encrypted before it is stored, matching the decrypt in
                // GetLicenseStatusFromRegistry.
                licenseInfo.Status = licstatus.ToString().ToEncrypt();
                SetLicenseStatusToRegistry(licenseInfo);
            }
            // Returns null when no license file exists, after the registry status has been
            // removed.
            return licenseInfo;
        }
    }
}
