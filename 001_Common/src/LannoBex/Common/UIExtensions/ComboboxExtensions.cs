/*
 * Binds WinForms combo boxes to item lists and preselects one entry. Every method runs the same
 * sequence: BeginUpdate, force DropDownList style so only listed entries can be picked, assign the
 * data source, set SelectedIndex by matching a key, then EndUpdate. The enum variant builds its
 * own list of display-name and value pairs. The other four bind the caller's list directly and
 * fall back to a caller-given index when nothing matches. No state is shared between calls.
 */
using LannoBex.Common.Business;
using LannoBex.Common.Item;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace LannoBex.Common.UIExtensions
{
    /// <summary>
    /// This is the ComboboxExtensions class
    /// </summary>
    public static class ComboboxExtensions
    {
        /// <summary>
        /// This method is used to attach enum display name
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cmb"></param>
        /// <param name="selectedValue"></param>
        public static void ToAttachEnumDisplayName<T>(this ComboBox cmb, T selectedValue = default)
        {
            cmb.BeginUpdate();
            cmb.DropDownStyle = ComboBoxStyle.DropDownList;

            IEnumerable<T> enumValues = EnumerationsExtensions.GetOrderedEnumValues<T>();
            List<KeyValuePair<string, T>> dataSource = new List<KeyValuePair<string, T>>();
            foreach (T enumValue in enumValues)
            {
                // Reads the DisplayAttribute on the enum member named by the value's ToString
                // text. Element 0 of the GetMember result is taken, so that text must name a
                // declared member.
                DisplayAttribute displayAttribute = enumValue.GetType().GetMember(enumValue.ToString())[0].GetCustomAttributes(typeof(DisplayAttribute), false).OfType<DisplayAttribute>().FirstOrDefault();
                // Members with no DisplayAttribute, or with a null Name, are left out of the list
                // and can't be chosen.
                if (displayAttribute?.Name != null)
                {
                    dataSource.Add(new KeyValuePair<string, T>(displayAttribute.Name, enumValue));
                }
            }
            cmb.DataSource = dataSource;
            // "Key" and "Value" are the KeyValuePair property names. The box therefore shows the
            // attribute name, and SelectedValue returns the enum value.
            cmb.DisplayMember = "Key";
            cmb.ValueMember = "Value";

            // When T is an enum this is never null, so the branch runs even when no value was
            // passed. The default (zero) value is then selected if it has a display name.
            if (selectedValue != null)
            {
                // Counts positions in dataSource, which is the bound list, so the count equals the
                // combo index. For example, a match on the second entry gives 1.
                var selNdx = -1;
                foreach (var item in dataSource)
                {
                    selNdx++;
                    // Values are compared by their ToString text, so a selected value Warning
                    // matches the item whose Value prints "Warning".
                    if (item.Value.ToString() == selectedValue.ToString())
                    {
                        cmb.SelectedIndex = selNdx;
                        break;
                    }
                }
            }

            cmb.EndUpdate();
        }
        /// <summary>
        /// This method is used to attach condition list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cmb"></param>
        /// <param name="list"></param>
        /// <param name="selectedGuid"></param>
        /// <param name="defaultNdx"></param>
        public static void ToAttachConditionList<T>(this ComboBox cmb, List<T> list, Guid selectedGuid, int defaultNdx = -1)
            where T : ConditionItem
        {
            cmb.BeginUpdate();
            cmb.DropDownStyle = ComboBoxStyle.DropDownList;

            // Clearing the source first makes the control rebind when the same list object is
            // passed again.
            cmb.DataSource = null;
            cmb.DataSource = list;

            // FindIndex gives -1 when no item carries the guid, and that sends control to the
            // fallback.
            var selectedNdx = list.FindIndex(x => x.ConditionGuid == selectedGuid);
            if (selectedNdx >= 0)
            {
                cmb.SelectedIndex = selectedNdx;
            }
            else
            {
                // The default of -1 leaves nothing selected. An index outside the list's range
                // makes SelectedIndex throw ArgumentOutOfRangeException.
                cmb.SelectedIndex = defaultNdx;
            }

            cmb.EndUpdate();
        }
        /// <summary>
        /// This method is used to attach action combo list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cmb"></param>
        /// <param name="list"></param>
        /// <param name="selectedGuid"></param>
        /// <param name="defaultNdx"></param>
        public static void ToAttachActionComboList<T>(this ComboBox cmb, List<T> list, Guid selectedGuid, int defaultNdx = -1)
            where T : ActionComboItem
        {
            cmb.BeginUpdate();
            cmb.DropDownStyle = ComboBoxStyle.DropDownList;

            cmb.DataSource = null;
            cmb.DataSource = list;

            // Matches on RowGuid, so the caller must pass the item's row id.
            var selectedNdx = list.FindIndex(x => x.RowGuid == selectedGuid);
            if (selectedNdx >= 0)
            {
                cmb.SelectedIndex = selectedNdx;
            }
            else
            {
                cmb.SelectedIndex = defaultNdx;
            }

            cmb.EndUpdate();
        }
        /// <summary>
        /// This method is used to attach VCard combo list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cmb"></param>
        /// <param name="list"></param>
        /// <param name="selectedKeyType"></param>
        /// <param name="defaultNdx"></param>
        public static void ToAttachVCardComboList<T>(this ComboBox cmb, List<T> list, string selectedKeyType, int defaultNdx = -1)
            where T : VCardItem
        {
            cmb.BeginUpdate();
            cmb.DropDownStyle = ComboBoxStyle.DropDownList;

            cmb.DataSource = null;
            cmb.DataSource = list;

            // Ordinal, case-sensitive string equality. A null key matches only items whose KeyType
            // is null.
            var selectedNdx = list.FindIndex(x => x.KeyType == selectedKeyType);
            if (selectedNdx >= 0)
            {
                cmb.SelectedIndex = selectedNdx;
            }
            else
            {
                cmb.SelectedIndex = defaultNdx;
            }

            cmb.EndUpdate();
        }
        /// <summary>
        /// This method is used to attach encoding combo list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cmb"></param>
        /// <param name="list"></param>
        /// <param name="encodingItem"></param>
        /// <param name="defaultNdx"></param>
        public static void ToAttachEncodingComboList<T>(this ComboBox cmb, List<T> list, EncodingItem encodingItem, int defaultNdx = -1)
            where T : EncodingItem
        {
            cmb.BeginUpdate();
            cmb.DropDownStyle = ComboBoxStyle.DropDownList;

            cmb.DataSource = null;
            cmb.DataSource = list;

            // Uses EncodingItem's == operator. Unless that operator is overloaded, this is
            // reference identity, so an equal-looking copy is not found.
            var selectedNdx = list.FindIndex(x => x == encodingItem);
            if (selectedNdx >= 0)
            {
                cmb.SelectedIndex = selectedNdx;
            }
            else
            {
                cmb.SelectedIndex = defaultNdx;
            }

            cmb.EndUpdate();
        }
    }
}
