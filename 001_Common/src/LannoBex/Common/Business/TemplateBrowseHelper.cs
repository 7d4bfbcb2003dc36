/*
 * Builds three fixed action combo entries (signature, disclaimer, functions) with fixed GUIDs and
 * orders 1 to 3, and maps a GUID back to its display text. GetText fills the shared AllGuids
 * dictionary from GetActionComboList on its first call and reads from it afterwards. The functions
 * entry's text depends on the license type at the time the entry is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LannoBex.Common.Item;

namespace LannoBex.Common.Business
{
    public class TemplateBrowseHelper
    {
        public static Guid SignatureGuid = Guid.Parse("70affd7e-95b8-437a-97c5-69d7de03cd15");
        public static Guid DisclaimerGuid = Guid.Parse("c6653708-4a2d-4625-a097-8fa88c9c0f68");
        public static Guid FunctionGuid = Guid.Parse("a90f3b64-1390-423c-958a-435e4b63b2e4");

        /// <summary>
        /// GetText fills this lazily, and the next GetText call fills it again whenever it is
        /// empty.
        /// </summary>
        public static Dictionary<Guid,string> AllGuids=new Dictionary<Guid, string>();

        public static string GetText(Guid guid)
        {
            if (AllGuids.Keys.Count == 0)
            {
                List<ActionComboItem> templateList=new List<ActionComboItem>();
                templateList.AddRange(GetActionComboList());
                foreach (var templateItem in templateList.Distinct().ToList())
                {
                    // Keeps the first text for a GUID, so a repeated GUID does not make Add throw.
                    if (!AllGuids.Keys.Contains(templateItem.RowGuid))
                    {
                        AllGuids.Add(templateItem.RowGuid, templateItem.DisplayText);
                    }
                }
            }
            if (AllGuids.ContainsKey(guid))
            {
                return AllGuids[guid];
            }
            // A GUID that is not one of the entries gets an empty string, never null.
            return string.Empty;
        }

        public static ActionComboItem GetSignatureItem(int order)
        {
            return new ActionComboItem(SignatureGuid, order, "Signature");
        }

        public static ActionComboItem GetDisclaimerItem(int order)
        {
            return new ActionComboItem(DisclaimerGuid, order, "Disclaimer");
        }

        public static ActionComboItem GetFunctionItem(int order)
        {
            string display = "Common Functions";
            // With no license info, or any license type other than Advanced, the text stays
            // "Common Functions".
            LicenseInfoItem licenseInfoItem = Helper.LicenseHelper.GetLicenseInfo();
            if (licenseInfoItem != null)
            {
                switch (licenseInfoItem.LicenseType)
                {
                    case LicenseType.Free:
                        break;
                    case LicenseType.Advanced:
                        display = "Advanced Functions";
                        break;
                }
            }

            return new ActionComboItem(FunctionGuid, order, display);
        }

        public static List<ActionComboItem> GetActionComboList()
        {
            return new List<ActionComboItem>
            {
                GetSignatureItem(1),
                GetDisclaimerItem(2),
                GetFunctionItem(3),
            };
        }
    }
}
