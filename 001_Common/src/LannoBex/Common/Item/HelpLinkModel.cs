/*
 * Groups help links under a base URL. Links starts as an empty list, never null.
 */
using System.Collections.Generic;

namespace LannoBex.Common.Item
{
    public class HelpLinkModel
    {
        public string BaseUrl { get; set; }
        public List<HelpLinkItem> Links { get; set; }
        public HelpLinkModel()
        {
            this.Links = new List<HelpLinkItem>();
        }
    }
}
