namespace LannoBex.Common.Item
{
    /// <summary>
    /// The agent settings kept under the product's registry key (RegistryBusiness) or in
    /// AppSettings.json (SettingsHelper). Strings default to "" because a null makes
    /// RegistryKey.SetValue throw; numbers default as SharedMemory does.
    /// </summary>
    public class AppSettingsItem
    {
        public int InheritFromMaster { get; set; }
        /// <summary>
        /// In minutes, so the default 30 is half an hour.
        /// </summary>
        public int CacheIntervalInMinute { get; set; } = 30;
        public int ForceNCAgentCacheClear { get; set; }
        public string MasterServer { get; set; } = string.Empty;
        public string ConfigPath { get; set; } = string.Empty;
        public int PerformanceModeEnabled { get; set; }
        public int EventLogsModeEnabled { get; set; }
        public int CheckModificationsPathIntervalInMinute { get; set; }
        public int SettingsVersion { get; set; }
        public int LogSizeInMB { get; set; } = 10;
        /// <summary>
        /// A charset name kept as text; unlike the other strings it does not default to empty.
        /// </summary>
        public string NonMimeCharset { get; set; } = "iso-8859-9";
        public int VerboseLogEnabled { get; set; }
        public int MaxMessageCountInVerboseMod { get; set; } = 500;
        public string PipeLineTracingEmailAddress { get; set; } = string.Empty;
        public string PixelTrackingUrl { get; set; } = string.Empty;
        public string PixelTrackingTenantGuid { get; set; } = string.Empty;
        public string CheckHeaderKeyName { get; set; } = string.Empty;
        public int CheckHeaderKeyNameEnabled { get; set; }
        public int TurboCacheDaysScan { get; set; } = 3;
        public int TurboCacheNestedGroupScan { get; set; } = 1;
        public int TurboCacheModeEnabled { get; set; }
        public int TurboCacheModeLogEnabled { get; set; }
        /// <summary>
        /// The QR numbers and EventLogSize have no initializer, so a new item holds 0 for each.
        /// </summary>
        public int QRDefaultSize { get; set; }
        public int QRMaxBytes { get; set; }
        public int QRMinPpm { get; set; }
        public int QRQuietZoneModules { get; set; }
        public int EventLogSize { get; set; }
    }
}
