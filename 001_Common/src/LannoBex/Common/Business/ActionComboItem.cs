/*
 * Plain item for a selectable action list: a row id, a sort order, the text shown and an enabled
 * flag that defaults to true in both constructors.
 */
using System;

namespace LannoBex.Common.Business
{
    public class ActionComboItem
    {
        public Guid RowGuid { get; set; }
        public int Order { get; set; }
        public string DisplayText { get; set; }

        public bool IsEnabled { get; set; }

        public ActionComboItem()
        {
            IsEnabled = true;
        }

        public ActionComboItem(Guid rowGuid, int order, string displayText, bool isEnabled = true)
        {
            RowGuid = rowGuid;
            Order = order;
            DisplayText = displayText;
            IsEnabled = isEnabled;
        }

        public override string ToString()
        {
            // A null DisplayText yields an empty string, so code that formats the item never gets
            // null.
            return DisplayText ?? "";
        }

    }
}
