/*
 * Reads and writes two JSON settings files, the transport converted item settings and the app
 * settings. Both getters start from a new default object and keep it when the file is absent. The
 * app settings pair catches every exception and logs it to the event log, while the transport pair
 * lets any exception reach the caller.
 */
using LannoBex.Common.Contants;
using LannoBex.Common.Item;
using System;

namespace LannoBex.Common.Helper
{
    public class SettingsHelper
    {
        public static TransportConvertedItem GetTransportConvertedItemSettings()
        {
            var item = new TransportConvertedItem();
            if (PathConstants.TransportConvertedItemSettingsJson.IsExists())
            {
                // There is no null check or catch here: a file holding null yields null, and a
                // read or parse failure propagates.
                item = Singleton<JsonHelper>.Instance.DeserizalizeObject<TransportConvertedItem>(Singleton<FileHelper>.Instance.ReadAllText(PathConstants.TransportConvertedItemSettingsJson));
            }

            return item;
        }

        public static TransportConvertedItem SetTransportConvertedItemSettings(TransportConvertedItem settings)
        {
            var json = Singleton<JsonHelper>.Instance.SerializeObject(settings, false);

            Singleton<FileHelper>.Instance.WriteToFile(PathConstants.TransportConvertedItemSettingsJson, json);

            return settings;
        }

        public static AppSettingsItem GetAppSettings()
        {
            var item = new AppSettingsItem();
            if (PathConstants.AppSettingsJson.IsExists())
            {
                try
                {
                    item = Singleton<JsonHelper>.Instance.DeserizalizeObject<AppSettingsItem>(Singleton<FileHelper>.Instance.ReadAllText(PathConstants.AppSettingsJson));

                    // A null parse result, for example from a file holding null, falls back to
                    // defaults.
                    if (item == null)
                    {
                        item = new AppSettingsItem();
                    }


                }
                catch (Exception ex)
                {
                    // When parsing throws, the default object built above is what gets returned.
                    EventLogHelper.WriteError("SettingsHelper GetAppSettings " + ex.Message);
                }
            }
            return item;
        }

        public static AppSettingsItem SetAppSettings(AppSettingsItem settings)
        {
            try
            {
                var json = Singleton<JsonHelper>.Instance.SerializeObject(settings, false);

                Singleton<FileHelper>.Instance.WriteToFile(PathConstants.AppSettingsJson, json);
            }
            catch (Exception ex)
            {
                EventLogHelper.WriteError("SettingsHelper SetAppSettings " + ex.Message);
            }
            // The argument is returned even when writing failed, so the result does not show
            // whether the save worked.
            return settings;
        }
    }
}
