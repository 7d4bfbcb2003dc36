/*
 * Reads and writes application settings as named values under one key in the 64-bit view of
 * HKEY_LOCAL_MACHINE, with the key path taken from RegistryHelper.BasePath. GetRegistrySettings
 * starts from a new AppSettingsItem and overwrites a property only when its named value exists.
 * Any exception stops the reading and returns the settings filled so far. SetRegistrySettings
 * writes every property back under the same names, opening the key for writing or creating it. It
 * reports failure through the returned ResultItem and the event log instead of throwing.
 */
using LannoBex.Common.Helper;
using LannoBex.Common.Item;
using System;
using System.Net;

namespace LannoBex.Common.Business
{
    public class RegistryBusiness
    {
        public static AppSettingsItem GetRegistrySettings()
        {
            // Each property keeps the value AppSettingsItem was constructed with whenever its
            // registry value is missing.
            AppSettingsItem settings = new AppSettingsItem();
            try
            {
                // A null BasePath becomes the empty string; SetRegistrySettings builds the path
                // the same way, so both methods address the same key.
                string basepath = Singleton<RegistryHelper>.Instance.BasePath ?? "";

                using var reg = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
                // The key is opened for reading only; CreateSubKey runs only when it is absent, and
                // without write access to HKLM the catch then returns defaults.
                using var rk = reg.OpenSubKey(basepath, false) ?? reg.CreateSubKey(basepath);

                // GetValue returns null for a missing name, which skips the assignment. The (int)
                // unboxing succeeds only for a DWORD, which arrives as a boxed int. A QWORD (boxed
                // long) or a string value throws InvalidCastException, the outer catch swallows
                // it, and every value after that one stays unread.
                object tryParseValue = rk.GetValue("InheritFromMaster");
                if (tryParseValue != null)
                {
                    settings.InheritFromMaster = (int)tryParseValue;                    
                }
                tryParseValue = rk.GetValue("CacheIntervalInMinute");
                if (tryParseValue != null)
                {
                    settings.CacheIntervalInMinute = (int)tryParseValue;
                }
                tryParseValue = rk.GetValue("ForceNCAgentCacheClear");
                if (tryParseValue != null)
                {
                    settings.ForceNCAgentCacheClear = (int)tryParseValue;
                }
                tryParseValue = rk.GetValue("MasterServer");
                if (tryParseValue != null)
                {
                    // A direct (string) cast throws on a non-string value and ends the read the
                    // same way. The Convert.ToString calls further down instead turn a DWORD
                    // holding 5 into "5".
                    settings.MasterServer = (string)tryParseValue;
                }
                tryParseValue = rk.GetValue("ConfigPath");
                if (tryParseValue != null)
                {
                    settings.ConfigPath = (string)tryParseValue;
                }                
                tryParseValue = rk.GetValue("PerformanceModeEnabled");
                if (tryParseValue != null)
                {
                    settings.PerformanceModeEnabled = (int)tryParseValue;
                }
                tryParseValue = rk.GetValue("EventLogsModeEnabled");
                if (tryParseValue != null)
                {
                    settings.EventLogsModeEnabled = (int)tryParseValue;
                }
                tryParseValue = rk.GetValue("CheckModificationsPathIntervalInMinute");
                if (tryParseValue != null)
                {
                    settings.CheckModificationsPathIntervalInMinute = (int)tryParseValue;
                }
                tryParseValue = rk.GetValue("SettingsVersion");
                if (tryParseValue != null)
                {
                    settings.SettingsVersion = (int)tryParseValue;
                }


                tryParseValue = rk.GetValue("LogSizeInMB");
                if (tryParseValue != null)
                {
                    settings.LogSizeInMB = (int)tryParseValue;
                }

                tryParseValue = rk.GetValue("NonMimeCharset");
                if (tryParseValue != null)
                {
                   // The default is used only when the value exists but converts to empty text; a
                   // missing value leaves NonMimeCharset as constructed.
                   string defaultCharset = "iso-8859-9";
                    if (!Convert.ToString( tryParseValue).IsNullOrEmpty() )
                    {
                        try
                        {
                             settings.NonMimeCharset = Convert.ToString(tryParseValue);
                        }
                        catch
                        {
                            settings.NonMimeCharset = defaultCharset;

                        }
                    }
                    else
                    {
                        settings.NonMimeCharset = defaultCharset;

                    }
                }


                tryParseValue = rk.GetValue("VerboseLogEnabled");
                if (tryParseValue != null)
                {
                    settings.VerboseLogEnabled = (int)tryParseValue;
                }


                tryParseValue = rk.GetValue("MaxMessageCountInVerboseMod");
                if (tryParseValue != null)
                {
                    settings.MaxMessageCountInVerboseMod = (int)tryParseValue;
                }
                tryParseValue = rk.GetValue("PipeLineTracingEmailAddress");
                if (tryParseValue != null)
                {
                    // Convert.ToString accepts any stored type, so a type mismatch in these string
                    // settings never stops the read.
                    settings.PipeLineTracingEmailAddress = Convert.ToString(tryParseValue);
                }
                tryParseValue = rk.GetValue("PixelTrackingUrl");
                if (tryParseValue != null)
                {
                    settings.PixelTrackingUrl = Convert.ToString( tryParseValue);
                }
                tryParseValue = rk.GetValue("PixelTrackingTenantGuid");
                if (tryParseValue != null)
                {
                    settings.PixelTrackingTenantGuid = Convert.ToString( tryParseValue);
                }

                tryParseValue = rk.GetValue("CheckHeaderKeyName");
                if (tryParseValue != null)
                {
                    settings.CheckHeaderKeyName = Convert.ToString(tryParseValue);
                }
                tryParseValue = rk.GetValue("CheckHeaderKeyNameEnabled");
                if (tryParseValue != null)
                {
                    settings.CheckHeaderKeyNameEnabled = (int)tryParseValue;
                }

                tryParseValue = rk.GetValue("TurboCacheDaysScan");
                if (tryParseValue != null)
                {
                    settings.TurboCacheDaysScan = (int)tryParseValue;
                }
                tryParseValue = rk.GetValue("TurboCacheNestedGroupScan");
                if (tryParseValue != null)
                {
                    settings.TurboCacheNestedGroupScan = (int)tryParseValue;
                }



                tryParseValue = rk.GetValue("TurboCacheModeEnabled");
                if (tryParseValue != null)
                {
                    settings.TurboCacheModeEnabled = (int)tryParseValue;
                }
                tryParseValue = rk.GetValue("TurboCacheModeLogEnabled");
                if (tryParseValue != null)
                {
                    settings.TurboCacheModeLogEnabled = (int)tryParseValue;
                }


                tryParseValue = rk.GetValue("QRDefaultSize");
                if (tryParseValue != null)
                {
                    settings.QRDefaultSize = (int)tryParseValue;
                }
                tryParseValue = rk.GetValue("QRMaxBytes");
                if (tryParseValue != null)
                {
                    settings.QRMaxBytes = (int)tryParseValue;
                }
                tryParseValue = rk.GetValue("QRMinPpm");
                if (tryParseValue != null)
                {
                    settings.QRMinPpm = (int)tryParseValue;
                }
                tryParseValue = rk.GetValue("QRQuietZoneModules");
                if (tryParseValue != null)
                {
                    settings.QRQuietZoneModules = (int)tryParseValue;
                }




                tryParseValue = rk.GetValue("EventLogSize");
                if (tryParseValue != null)
                {
                    settings.EventLogSize = (int)tryParseValue;
                }

            }
            catch 
            {


               
            }
            // This is returned even after an exception, holding every property read before the
            // failing value.
            return settings;
        }

        public static ResultItem<bool> SetRegistrySettings(AppSettingsItem settings)
        {
            ResultItem<bool> result = new ResultItem<bool>(true, false, "", HttpStatusCode.OK);
            // A null argument writes nothing and still returns the initial result built above.
            if (settings == null)
            {
                return result;
            }
            try
            {
                string basepath = Singleton<RegistryHelper>.Instance.BasePath ?? "";

                using var reg = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
                // The key is opened writable here, unlike the read path, and CreateSubKey makes it
                // when it is absent.
                using var rk = reg.OpenSubKey(basepath, true) ?? reg.CreateSubKey(basepath);
                // SetValue stores an int as a DWORD, the only kind the (int) casts in
                // GetRegistrySettings accept, so values round-trip while these properties stay
                // int.
                rk.SetValue("InheritFromMaster", settings.InheritFromMaster);
                rk.SetValue("CacheIntervalInMinute", settings.CacheIntervalInMinute);
                rk.SetValue("ForceNCAgentCacheClear", settings.ForceNCAgentCacheClear);
                // SetValue rejects a null value, so a null string property throws here. Values
                // already written stay in the registry, later ones are skipped, and the catch
                // reports the failure.
                rk.SetValue("MasterServer", settings.MasterServer);
                rk.SetValue("ConfigPath", settings.ConfigPath);
                rk.SetValue("PerformanceModeEnabled", settings.PerformanceModeEnabled);
                rk.SetValue("EventLogsModeEnabled", settings.EventLogsModeEnabled);
                rk.SetValue("CheckModificationsPathIntervalInMinute", settings.CheckModificationsPathIntervalInMinute);
                rk.SetValue("SettingsVersion", settings.SettingsVersion);
                rk.SetValue("LogSizeInMB", settings.LogSizeInMB);

                // The charset is written as given, so an empty string stored here is read back as
                // the iso-8859-9 default.
                rk.SetValue("NonMimeCharset", settings.NonMimeCharset);
                rk.SetValue("VerboseLogEnabled", settings.VerboseLogEnabled);
                rk.SetValue("MaxMessageCountInVerboseMod", settings.MaxMessageCountInVerboseMod);
                rk.SetValue("PipeLineTracingEmailAddress", settings.PipeLineTracingEmailAddress);

                rk.SetValue("PixelTrackingUrl", settings.PixelTrackingUrl);
                rk.SetValue("PixelTrackingTenantGuid", settings.PixelTrackingTenantGuid);
                rk.SetValue("CheckHeaderKeyName", settings.CheckHeaderKeyName);
                rk.SetValue("CheckHeaderKeyNameEnabled", settings.CheckHeaderKeyNameEnabled);

                rk.SetValue("TurboCacheDaysScan", settings.TurboCacheDaysScan);
                rk.SetValue("TurboCacheNestedGroupScan", settings.TurboCacheNestedGroupScan);

                rk.SetValue("TurboCacheModeEnabled", settings.TurboCacheModeEnabled);
                rk.SetValue("TurboCacheModeLogEnabled", settings.TurboCacheModeLogEnabled);

                rk.SetValue("QRDefaultSize", settings.QRDefaultSize);
                rk.SetValue("QRMaxBytes", settings.QRMaxBytes);
                rk.SetValue("QRMinPpm", settings.QRMinPpm);
                rk.SetValue("QRQuietZoneModules", settings.QRQuietZoneModules);


                rk.SetValue("EventLogSize", settings.EventLogSize);

            }
            catch (Exception ex)
            {
                
                // Failures are logged and returned in the result instead of propagating to the
                // caller.
                EventLogHelper.WriteError("RegistryBusiness SetRegistrySettings "+ex.Message);

                // The result carries the failure, while any values written before the exception
                // remain in the key.
                result.IsOk = false;
                result.Message = ex.Message;
            }
            return result;
        }
    }
}
