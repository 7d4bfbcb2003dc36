/*
 * One entry in a template catalog: a display name, an ActionTypeEnum kind, an order number and a
 * Behaviour id.
 */
using LannoBex.Common.Business;
using LannoBex.Common.Models;
using System;

namespace LannoBex.Common.Item
{
    public class TemplateCatalogItem
    {
        public Guid RowGuid { get; set; }
        public int OrderNum { get; set; }
        public string DisplayName { get; set; }
        public ActionTypeEnum CatalogType { get; set; }
        public int DontAddIfPresent { get; set; }
        public Guid Behaviour { get; set; }

        /// <summary>
        /// The parameterless constructor sets Behaviour from ConditionHelper.SeperatorBehaviour.
        /// </summary>
        public TemplateCatalogItem()
        {
            this.RowGuid = System.Guid.NewGuid();
            this.DontAddIfPresent = 0;
            this.Behaviour = ConditionHelper.SeperatorBehaviour;
        }

        /// <summary>
        /// This constructor sets the name and type only. Behaviour and OrderNum are left at their
        /// defaults, unlike in the parameterless constructor.
        /// </summary>
        public TemplateCatalogItem(string templateName, ActionTypeEnum actionType)
        {
            this.RowGuid = System.Guid.NewGuid();
            this.DisplayName = templateName;
            this.CatalogType = actionType;
        }

        public override string ToString()
        {
            return DisplayName ?? "";
        }

    }
}
