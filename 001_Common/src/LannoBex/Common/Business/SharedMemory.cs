/*
 * Keeps a process-wide, case-insensitive, expiring key/value cache plus static settings fields
 * filled from the registry through it. Each private getter checks its own entry, keyed by its
 * method name, and on a miss reads one registry value, wraps it in a string or int DTO and caches
 * it with CacheIntervalInMinute as lifetime. The static constructor creates the dictionary before
 * running the getters. RefreshCache drops every key not prefixed "AD-", including these setting
 * entries, then reruns the getters so they read the registry again. "AD-" entries survive that and
 * go only with an AD or full clear.
 */
using LannoBex.Common.Contants;
using LannoBex.Common.Dtos;
using LannoBex.Common.Helper;
using LannoBex.Common.Item;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace LannoBex.Common.Business
{
    public static class SharedMemory
    {
        /// <summary>
        /// True only when TurboCacheModeLogEnabled equals 1; any other value, e.g. 2, leaves it
        /// false. It is set at the end of the constructor and of RefreshCache.
        /// </summary>
        public static bool WillLogFileInformation = false;
        public static AppSettingsItem AppSettings;
        /// <summary>
        /// The shared store, created by Clear with an ordinal case-insensitive comparer, so "ad-x"
        /// and "AD-X" are one key. Any static member access runs the static constructor first, and
        /// that creates the dictionary before Get or AddOrUpdate can run.
        /// </summary>
        static ConcurrentDictionary<string, CacheItem> Dic;

        /// <summary>
        /// These initial values hold only until the static constructor overwrites them with the
        /// getter results; the int fields keep the raw registry numbers.
        /// </summary>
        public static string NonMimeCharset = string.Empty;
        public static int IsPerformance = 0;
        public static int IsEventLogs = 0;
        public static int LogSizeInMB = 0;
        public static int VerboseLogEnabled = 0;
        public static int MaxMessageCountInVerboseMod = 0;
        public static string PipeLineTracingEmailAddress = string.Empty;
        public static int CacheIntervalInMinute = 0;
        public static string PixelTrackingUrl = string.Empty;
        public static string PixelTrackingTenantGuid = string.Empty;
        public static string CheckHeaderKeyName = string.Empty;
        public static int CheckHeaderKeyNameEnabled = 0;

        /// <summary>
        /// The turbo cache and QR fields follow the same pattern; their effective defaults live in
        /// the matching getters, e.g. 3 for TurboCacheDaysScan and 1 for TurboCacheNestedGroupScan.
        /// </summary>
        public static int TurboCacheDaysScan = 0;
        public static int TurboCacheNestedGroupScan = 0;
        public static int TurboCacheModeEnabled = 0;
        public static int TurboCacheModeLogEnabled = 0;
        public static int QRDefaultSize = 0;
        public static int QRMinPpm = 0;
        public static int QRQuietZoneModules = 0;
        public static int QRMaxBytes = 0;
        public static int EventLogSize = 0;

        /// <summary>
        /// Runs once, before first use of any member. Clear(None) only creates the dictionary,
        /// which must exist before the getters below call Get and AddOrUpdate.
        /// </summary>
        static SharedMemory()
        {
            if (Dic == null)
            {
                Clear(SharedClearType.None);
            }

            // AppSettings is loaded here only if still null, while RefreshCache always reloads it.
            if (AppSettings == null)
                AppSettings = RegistryBusiness.GetRegistrySettings();

            // Getters called before GetCacheIntervalInMinuteFromRegistry store their entries with
            // the field's previous value as lifetime, which is 0 at start-up.
            NonMimeCharset = GetNonMimeCharSetFromRegistry();
            IsPerformance = GetIsPerformanceFromRegistry();
            IsEventLogs = GetEventLogsFromRegistry();
            LogSizeInMB = GetLogSizeInMBFromRegistry();
            VerboseLogEnabled = GetVerboseLogEnabledFromRegistry();
            MaxMessageCountInVerboseMod = GetMaxMessageCountInVerboseModFromRegistry();
            PipeLineTracingEmailAddress = GetPipeLineTracingEmailAddressFromRegistry();
            CacheIntervalInMinute = GetCacheIntervalInMinuteFromRegistry();
            PixelTrackingUrl = GetPixelTrackingUrlFromRegistry();
            PixelTrackingTenantGuid = GetPixelTrackingTenantGuidFromRegistry();
            CheckHeaderKeyName = GetCacheCheckHeaderKeyNameFromRegistry();
            CheckHeaderKeyNameEnabled = GetCacheCheckHeaderKeyNameEnabledFromRegistry();
            TurboCacheDaysScan = GetCacheTurboCacheDaysScanFromRegistry();
            TurboCacheNestedGroupScan = GetCacheTurboCacheNestedGroupScanFromRegistry();
            TurboCacheModeEnabled = GetCacheTurboCacheModeEnabledFromRegistry();
            TurboCacheModeLogEnabled = GetCacheTurboCacheModeLogEnabledFromRegistry();
            
            QRDefaultSize = GetQRDefaultSizeFromRegistry();
            QRMinPpm = GetQRMinPpmFromRegistry();
            QRQuietZoneModules = GetQRQuietZoneModulesFromRegistry();
            QRMaxBytes = GetQRMaxBytesFromRegistry();
            EventLogSize = GetEventLogSizeFromRegistry();

            // Derived last, after TurboCacheModeLogEnabled holds its registry value.
            WillLogFileInformation = TurboCacheModeLogEnabled == 1;
        }

        /// <summary>
        /// Re-reads every setting. FileSystemClear first removes all keys not prefixed "AD-", which
        /// include the getters' own entries; without it each getter would return its cached value
        /// instead of reading the registry again. "AD-" entries are kept.
        /// </summary>
        public static void RefreshCache()
        {
            Clear(SharedClearType.FileSystemClear);

            // Unlike the constructor, AppSettings is reloaded unconditionally.
            AppSettings = RegistryBusiness.GetRegistrySettings();
            NonMimeCharset = GetNonMimeCharSetFromRegistry();
            IsPerformance = GetIsPerformanceFromRegistry();
            IsEventLogs = GetEventLogsFromRegistry();
            LogSizeInMB = GetLogSizeInMBFromRegistry();
            VerboseLogEnabled = GetVerboseLogEnabledFromRegistry();
            MaxMessageCountInVerboseMod = GetMaxMessageCountInVerboseModFromRegistry();
            PipeLineTracingEmailAddress = GetPipeLineTracingEmailAddressFromRegistry();
            // Getters above this one cache with the old CacheIntervalInMinute as lifetime; those
            // after it use the newly read value.
            CacheIntervalInMinute = GetCacheIntervalInMinuteFromRegistry();
            PixelTrackingUrl = GetPixelTrackingUrlFromRegistry();
            PixelTrackingTenantGuid = GetPixelTrackingTenantGuidFromRegistry();
            TurboCacheDaysScan = GetCacheTurboCacheDaysScanFromRegistry();
            TurboCacheNestedGroupScan = GetCacheTurboCacheNestedGroupScanFromRegistry();
            TurboCacheModeEnabled = GetCacheTurboCacheModeEnabledFromRegistry();
            TurboCacheModeLogEnabled = GetCacheTurboCacheModeLogEnabledFromRegistry();

            QRDefaultSize = GetQRDefaultSizeFromRegistry();
            QRMinPpm = GetQRMinPpmFromRegistry();
            QRQuietZoneModules = GetQRQuietZoneModulesFromRegistry();
            QRMaxBytes = GetQRMaxBytesFromRegistry();
            EventLogSize = GetEventLogSizeFromRegistry();
            CheckHeaderKeyName = GetCacheCheckHeaderKeyNameFromRegistry();

            CheckHeaderKeyNameEnabled = GetCacheCheckHeaderKeyNameEnabledFromRegistry();
            WillLogFileInformation = TurboCacheModeLogEnabled == 1;
        }

        /// <summary>
        /// Returns the cached value cast to T, or default(T) when the dictionary is missing, the
        /// key is absent or the entry has expired. Lookup ignores case, and a stored value of an
        /// incompatible type makes the cast throw.
        /// </summary>
        public static T Get<T>(string key)
        {
            if (Dic != null &&
            Dic.TryGetValue(key, out var item))
            {
                if (!item.IsExpired)
                {
                    return (T)item.Value;
                }
                else
                {
                    // Expired entries are removed here, on read; nothing else in the class removes
                    // entries by expiry, so the next caller sees a miss and reloads.
                    Dic.TryRemove(key, out var removed);
                }
            }
            return default;
        }

        /// <summary>
        /// The new CacheItem replaces any existing entry, expired or not, and takes
        /// CacheIntervalInMinute as it stands at the moment of this call.
        /// </summary>
        public static void AddOrUpdate(string key, object value)
        {
            var cacheItem = new CacheItem(value, CacheIntervalInMinute);

            Dic.AddOrUpdate(key, cacheItem, (k, oldVal) =>
            {
                return cacheItem;
            });
        }

        /// <summary>
        /// Creates the dictionary on first call, then removes entries by type: AllClear empties it,
        /// FileSystemClear keeps only "AD-" keys, ADCacheClear removes only "AD-" keys, and None or
        /// any other value removes nothing.
        /// </summary>
        public static void Clear(SharedClearType sharedClearType)
        {
            if (Dic == null)
            {
                // Concurrency level is twice the processor count, e.g. 16 on 8 cores, and the
                // initial capacity is 131072 entries (128 * 1024).
                Dic = new ConcurrentDictionary<string, CacheItem>(
                         concurrencyLevel: Environment.ProcessorCount * 2,
                         capacity: 128 * 1024,
                         comparer: StringComparer.OrdinalIgnoreCase);
            }

            switch (sharedClearType)
            {
                case SharedClearType.AllClear:
                    Dic.Clear();
                    break;
                case SharedClearType.FileSystemClear:

                    // Keys returns a snapshot, so removing entries inside this loop does not
                    // disturb it; keys added meanwhile are not visited.
                    foreach (var key in Dic.Keys)
                    {
                        // The prefix test ignores case, so "ad-user" is kept as well.
                        if (!key.StartsWith("AD-", StringComparison.OrdinalIgnoreCase))
                        {
                            Dic.TryRemove(key, out var removed);
                        }
                    }

                    break;
                case SharedClearType.ADCacheClear:
                    // ToList materialises the matching keys before removal; with keys "AD-1",
                    // "ad-2" and "Setting", only the first two are removed.
                    foreach (var key in Dic.Keys.Where(k => k.StartsWith("AD-", StringComparison.OrdinalIgnoreCase)).ToList())
                        Dic.TryRemove(key, out _);

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns a separate Dictionary with the same case-insensitive comparer; later adds or
        /// removes in the cache do not change its keys. Expired entries are included.
        /// </summary>
        public static Dictionary<string, CacheItem> GetDictionary()
        {
            return Dic.ToDictionary(kvp => kvp.Key, kvp => kvp.Value, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Counts every entry, expired ones included, and gives 0 when the dictionary does not
        /// exist.
        /// </summary>
        public static int GetCacheKeyCount()
        {
            return Dic?.Count ?? 0;
        }

        /// <summary>
        /// Gets the total memory usage of the cache (in Byte).
        /// </summary>
        /// <returns>The total size of the cache in bytes.</returns>
        public static long GetCacheSize()
        {
            // The dictionary is enumerated live, so entries added or removed during the loop may
            // or may not be counted; null values add nothing.
            long totalSize = 0;
            if (Dic != null)
            {
                foreach (var kvp in Dic)
                {
                    if (kvp.Value != null)
                    {
                        totalSize += Helper.MemoryHelper.CalculateKeyValuePairSize(kvp.Key, kvp.Value);
                    }
                }
            }
            return totalSize;
        }


        /// <summary>
        /// Builds the version string by replacing the placeholder with the registry "Version"
        /// value, or with "1.0.0" when that value is absent.
        /// </summary>
        public static string GetVersionText()
        {
            var version = "LannoBex v@@version by TELRILIX";
            var clientVersion = "1.0.0";

            var versionTuple = RegistryHelper.Instance.GetValue("Version", "1.0.0");
            if (versionTuple.exists)
            {
                clientVersion = versionTuple.value;
            }

            return version.Replace("@@version", clientVersion);
        }


        /// <summary>
        /// As in every getter here, the registry read and AddOrUpdate share one try block: when the
        /// read throws, the default is returned, nothing is cached and the next call reads the
        /// registry again.
        /// </summary>
        private static string GetNonMimeCharSetFromRegistry()
        {
            var key = "GetNonMimeCharSetFromRegistry";
            var item = Get<SharedStringValueDto>(key);
            if (item == null)
            {
                // Starting from the default means an absent value or a failed read still returns a
                // charset.
                item = new SharedStringValueDto("iso-8859-9");
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("NonMimeCharset", "iso-8859-9");
                    if (tuple.exists)
                    {
                        item = new SharedStringValueDto(tuple.value);
                    }
                    // Cached even when the value is absent, so later calls skip the registry until
                    // the entry expires or is cleared.
                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// Reads "PerformanceModeEnabled"; a present value goes through ToIntDef, an absent one
        /// leaves 0.
        /// </summary>
        private static int GetIsPerformanceFromRegistry()
        {
            var key = "GetIsPerformanceFromRegistry";
            var item = Get<SharedIntValueDto>(key);
            if (item == null)
            {
                item = new SharedIntValueDto(0);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("PerformanceModeEnabled", 0);
                    if (tuple.exists)
                    {
                        // ToIntDef is applied here, while most other int getters assign the
                        // registry value directly.
                        item.Data = tuple.value.ToIntDef();
                    }

                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// Same shape as the performance flag, reading "EventLogsModeEnabled" with 0 when absent.
        /// </summary>
        private static int GetEventLogsFromRegistry()
        {
            var key = "GetEventLogsFromRegistry";
            var item = Get<SharedIntValueDto>(key);
            if (item == null)
            {
                item = new SharedIntValueDto(0);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("EventLogsModeEnabled", 0);
                    if (tuple.exists)
                    {
                        item.Data = tuple.value.ToIntDef();
                    }

                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// Only a present, positive value replaces the default of 10: stored 25 gives 25, stored 0
        /// or -3 leaves 10.
        /// </summary>
        private static int GetLogSizeInMBFromRegistry()
        {
            var key = "GetLogSizeInMBFromRegistry";
            var item = Get<SharedIntValueDto>(key);
            if (item == null)
            {
                item = new SharedIntValueDto(10);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("LogSizeInMB", 10);
                    if (tuple.exists)
                    {
                        if (tuple.value > 0)
                        {
                            item.Data = tuple.value.ToIntDef(10);
                        }
                    }

                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// Public, so callers can read the cached entry directly; it reads the registry again only
        /// after expiry or a clear, and until RefreshCache runs its result may differ from the
        /// VerboseLogEnabled field.
        /// </summary>
        public static int GetVerboseLogEnabledFromRegistry()
        {
            var key = "GetVerboseLogEnabledFromRegistry";
            var item = Get<SharedIntValueDto>(key);
            if (item == null)
            {
                item = new SharedIntValueDto(0);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("VerboseLogEnabled", 0);
                    if (tuple.exists)
                    {
                        item.Data = tuple.value;
                    }

                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// The 500 fallback applies only when the value is absent; a present value, including 0, is
        /// used as is.
        /// </summary>
        private static int GetMaxMessageCountInVerboseModFromRegistry()
        {
            var key = "GetMaxMessageCountInVerboseModFromRegistry";
            var item = Get<SharedIntValueDto>(key);
            if (item == null)
            {
                item = new SharedIntValueDto(500);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("MaxMessageCountInVerboseMod", 0);
                    if (tuple.exists)
                    {
                        item.Data = tuple.value;
                    }

                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// Absent value gives an empty string; a present one is returned unvalidated.
        /// </summary>
        private static string GetPipeLineTracingEmailAddressFromRegistry()
        {
            var key = "GetPipeLineTracingEmailAddressFromRegistry";
            var item = Get<SharedStringValueDto>(key);
            if (item == null)
            {
                item = new SharedStringValueDto(string.Empty);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("PipeLineTracingEmailAddress", string.Empty);
                    if (tuple.exists)
                    {
                        item.Data = tuple.value;
                    }

                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// Supplies the lifetime passed to each new CacheItem. Only a present, positive value
        /// replaces 30: stored 60 gives 60, stored 0 leaves 30.
        /// </summary>
        private static int GetCacheIntervalInMinuteFromRegistry()
        {
            var key = "GetCacheIntervalInMinuteFromRegistry";
            var item = Get<SharedIntValueDto>(key);
            if (item == null)
            {
                item = new SharedIntValueDto(30);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("CacheIntervalInMinute", 12 * 60);
                    if (tuple.exists)
                    {
                        if (tuple.value > 0)
                        {
                            item.Data = tuple.value;
                        }
                    }

                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// Public like the verbose getter; it serves the cached entry, so a registry change shows
        /// here after expiry or a clear, and in the PixelTrackingUrl field only after RefreshCache.
        /// </summary>
        public static string GetPixelTrackingUrlFromRegistry()
        {
            var key = "GetPixelTrackingUrlFromRegistry";
            var item = Get<SharedStringValueDto>(key);
            if (item == null)
            {
                item = new SharedStringValueDto(string.Empty);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("PixelTrackingUrl", string.Empty);
                    if (tuple.exists)
                    {
                        item.Data = tuple.value;
                    }

                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// Same pattern as the URL getter; the value is returned as stored text and is not parsed
        /// as a Guid.
        /// </summary>
        public static string GetPixelTrackingTenantGuidFromRegistry()
        {
            var key = "GetPixelTrackingTenantGuidFromRegistry";
            var item = Get<SharedStringValueDto>(key);
            if (item == null)
            {
                item = new SharedStringValueDto(string.Empty);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("PixelTrackingTenantGuid", string.Empty);
                    if (tuple.exists)
                    {
                        item.Data = tuple.value;
                    }

                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// Header key name, empty when absent.
        /// </summary>
        private static string GetCacheCheckHeaderKeyNameFromRegistry()
        {
            var key = "GetCacheCheckHeaderKeyNameFromRegistry";
            var item = Get<SharedStringValueDto>(key);
            if (item == null)
            {
                item = new SharedStringValueDto(string.Empty);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("CheckHeaderKeyName", string.Empty);
                    if (tuple.exists)
                    {
                        item.Data = tuple.value;
                    }

                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// Stored as the raw integer, so any non-zero value, not only 1, reaches
        /// CheckHeaderKeyNameEnabled.
        /// </summary>
        private static int GetCacheCheckHeaderKeyNameEnabledFromRegistry()
        {
            var key = "GetCacheCheckHeaderKeyNameEnabledFromRegistry";
            var item = Get<SharedIntValueDto>(key);
            if (item == null)
            {
                item = new SharedIntValueDto(0);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("CheckHeaderKeyNameEnabled", 0);
                    if (tuple.exists)
                    {
                        item.Data = tuple.value;
                    }

                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// Default 3 when absent; a present value is taken without a range check, so 0 or a
        /// negative number passes through.
        /// </summary>
        private static int GetCacheTurboCacheDaysScanFromRegistry()
        {
            var key = "GetCacheTurboCacheDaysScanFromRegistry";
            var item = Get<SharedIntValueDto>(key);
            if (item == null)
            {
                item = new SharedIntValueDto(3);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("TurboCacheDaysScan", 3);
                    if (tuple.exists)
                    {
                        item.Data = tuple.value;
                    }
                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// Default 1 when absent; a present value passes through unchecked.
        /// </summary>
        private static int GetCacheTurboCacheNestedGroupScanFromRegistry()
        {
            var key = "GetCacheTurboCacheNestedGroupScanFromRegistry";
            var item = Get<SharedIntValueDto>(key);
            if (item == null)
            {
                item = new SharedIntValueDto(1);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("TurboCacheNestedGroupScan", 1);
                    if (tuple.exists)
                    {
                        item.Data = tuple.value;
                    }
                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// Default 0 when absent; the value lands in TurboCacheModeEnabled exactly as read.
        /// </summary>
        private static int GetCacheTurboCacheModeEnabledFromRegistry()
        {
            var key = "GetCacheTurboCacheModeEnabledFromRegistry";
            var item = Get<SharedIntValueDto>(key);
            if (item == null)
            {
                item = new SharedIntValueDto(0);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("TurboCacheModeEnabled", 0);
                    if (tuple.exists)
                    {
                        item.Data = tuple.value;
                    }
                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// Feeds WillLogFileInformation, which becomes true only for a stored 1.
        /// </summary>
        private static int GetCacheTurboCacheModeLogEnabledFromRegistry()
        {
            var key = "GetCacheTurboCacheModeLogEnabledFromRegistry";
            var item = Get<SharedIntValueDto>(key);
            if (item == null)
            {
                item = new SharedIntValueDto(0);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("TurboCacheModeLogEnabled", 0);
                    if (tuple.exists)
                    {
                        item.Data = tuple.value;
                    }
                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }
   
        /// <summary>
        /// The QR getters share one shape: default 0 when absent, a present value stored without a
        /// range check.
        /// </summary>
        private static int GetQRDefaultSizeFromRegistry()
        {
            var key = "GetQRDefaultSizeFromRegistry";
            var item = Get<SharedIntValueDto>(key);
            if (item == null)
            {
                item = new SharedIntValueDto(0);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("QRDefaultSize", 0);
                    if (tuple.exists)
                    {
                        item.Data = tuple.value;
                    }
                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// Default 0 when absent; the result goes to QRMinPpm.
        /// </summary>
        private static int GetQRMinPpmFromRegistry()
        {
            var key = "GetQRMinPpmFromRegistry";
            var item = Get<SharedIntValueDto>(key);
            if (item == null)
            {
                item = new SharedIntValueDto(0);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("QRMinPpm", 0);
                    if (tuple.exists)
                    {
                        item.Data = tuple.value;
                    }
                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// Default 0 when absent; the result goes to QRQuietZoneModules.
        /// </summary>
        private static int GetQRQuietZoneModulesFromRegistry()
        {
            var key = "GetQRQuietZoneModulesFromRegistry";
            var item = Get<SharedIntValueDto>(key);
            if (item == null)
            {
                item = new SharedIntValueDto(0);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("QRQuietZoneModules", 0);
                    if (tuple.exists)
                    {
                        item.Data = tuple.value;
                    }
                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// Default 0 when absent; the result goes to QRMaxBytes.
        /// </summary>
        private static int GetQRMaxBytesFromRegistry()
        {
            var key = "GetQRMaxBytesFromRegistry";
            var item = Get<SharedIntValueDto>(key);
            if (item == null)
            {
                item = new SharedIntValueDto(0);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("QRMaxBytes", 0);
                    if (tuple.exists)
                    {
                        item.Data = tuple.value;
                    }
                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }

        /// <summary>
        /// Default 0 when absent; the result goes to EventLogSize.
        /// </summary>
        private static int GetEventLogSizeFromRegistry()
        {
            var key = "GetEventLogSizeFromRegistry";
            var item = Get<SharedIntValueDto>(key);
            if (item == null)
            {
                item = new SharedIntValueDto(0);
                try
                {
                    var tuple = Helper.RegistryHelper.Instance.GetValue("EventLogSize", 0);
                    if (tuple.exists)
                    {
                        item.Data = tuple.value;
                    }
                    AddOrUpdate(key, item);
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteError("Cache error in " + key + " " + ex.Message);
                }
            }
            return item.Data;
        }
    }
}
