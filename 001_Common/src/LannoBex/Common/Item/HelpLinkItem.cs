/*
 * Holds one help link entry. A new entry gets a fresh HelpGuid and IsEnabled set to 1. ToString
 * shows the URL, or an empty string when it is null.
 */
using System;

namespace LannoBex.Common.Item
{
    public class HelpLinkItem
    {
        public string HelpId { get; set; }
        public Guid HelpGuid { get; set; }
        public string HelpUrl { get; set; }
        public string Description { get; set; }
        public int IsEnabled { get; set; }
        public HelpLinkItem()
        {
            this.HelpGuid = System.Guid.NewGuid();
            this.IsEnabled = 1;
        }
        public override string ToString()
        {
            return HelpUrl ?? "";
        }
    }
}
