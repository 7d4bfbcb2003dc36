/*
 * Models a named set of vCard fields for a form. Each VCardModel gets a new RowGuid and starts
 * with an empty Vcards list.
 */
using LannoBex.Common.Business;
using LannoBex.Common.Contants;
using LannoBex.Common.Controls;
using LannoBex.Common.Extensions;
using LannoBex.Common.Services;
using System;
using System.Collections.Generic;

namespace LannoBex.Common.Item
{
    public class VCardItem
    {
        public string DisplayText { get; set; }
        public string KeyType { get; set; }
        public string Key { get; set; }
        public string KeySuffix { get; set; }
        public string Input { get; set; }
        /// <summary>
        /// JsonIgnore keeps Value out of Newtonsoft JSON output. A deserialized item therefore has
        /// Value null until code fills it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Value { get; set; }
        public override string ToString()
        {
            return DisplayText ?? "";
        }
    }

    public class VCardModel
    {
        public string Name { get; set; }
        public Guid RowGuid { get; set; }
        public List<VCardItem> Vcards { get; set; }
        /// <summary>
        /// Vcards starts as an empty list, so items can be added at once. ToString falls back to an
        /// empty string when Name is null.
        /// </summary>
        public VCardModel()
        {
            this.RowGuid = System.Guid.NewGuid();
            this.Vcards = new List<VCardItem>();
        }

        public override string ToString()
        {
            return Name ?? "";
        }
    }
}
