using System;
using System.ComponentModel.DataAnnotations;

namespace LannoBex.Common.Business
{
    /// <summary>
    /// What SharedMemory.Clear removes. The numbers are also the registry value
    /// ForceNCAgentCacheClear: 1 clears everything and makes the agent reload the turbo cache.
    /// ConditionsCache and TurboCache are that same value, so any combination of them clears all.
    /// </summary>
    [Flags]
    public enum SharedClearType
    {
        None = 0,
        AllClear = 1,
        /// <summary>
        /// These are aliases of AllClear, so HasFlag(ConditionsCache) is true for any value with
        /// bit 1 set. ToString of 1 may give any of the three names.
        /// </summary>
        ConditionsCache = AllClear,
        TurboCache = AllClear,
        /// <summary>
        /// The bits combine: 6 clears the file system and directory caches but leaves the
        /// conditions and turbo cache.
        /// </summary>
        FileSystemClear = 2,
        ADCacheClear = 4
    }

    /// <summary>
    /// Kind of a rule action and of a template catalog; stored as an int in the JSON files.
    /// </summary>
    public enum ActionTypeEnum
    {
        [Display(Name = "Signature", Order = 1)]
        Signature = 1,
        [Display(Name = "Disclaimer", Order = 2)]
        Disclaimer = 2,
        [Display(Name = "Functions", Order = 3)]
        RemoteAction = 3
    }

    /// <summary>
    /// How rendered images are embedded: as cid: references to inline attachments or as data: URIs.
    /// </summary>
    public enum ImageEmbedMode
    {
        Cid = 0,
        DataUri = 1
    }

    /// <summary>
    /// Whether content goes before or after the separator a rule found.
    /// </summary>
    public enum InsertSide
    {
        Before = 0,
        After = 1
    }

    /// <summary>
    /// Decides how an image is embedded and returns the address the HTML should use for it.
    /// </summary>
    public interface IInlineImageSink
    {
        string Embed(byte[] bytes, string mimeType, string extensionNoDot, System.Collections.Generic.List<InlineAsset> bag);
    }

    /// <summary>
    /// A SharedMemory entry that expires the given number of minutes after it is made; zero
    /// minutes means it is already expired, so the next read goes back to the source.
    /// </summary>
    public class CacheItem
    {
        public object Value { get; private set; }
        public DateTime ExpireTime { get; private set; }
        /// <summary>
        /// Expiry uses local time both when the item is made and when it is read, so a clock change
        /// moves it.
        /// </summary>
        public bool IsExpired => DateTime.Now >= ExpireTime;

        public CacheItem(object value, int minutes)
        {
            Value = value;
            // Negative minutes also give an item that is already expired.
            ExpireTime = DateTime.Now.AddMinutes(minutes);
        }
    }
}
