/*
 * Loads and saves the template catalogs for signatures and disclaimers and reads each template's
 * stored content. The action type picks both the catalog JSON path and the content folder; other
 * types give an empty path or empty content. Loading and saving both renumber OrderNum from 1 in
 * list order, so stored numbers always match list position.
 */
using System.Collections.Generic;
using LannoBex.Common.Contants;
using LannoBex.Common.Helper;
using LannoBex.Common.Item;
using LannoBex.Common.Models;
using System.Linq;

namespace LannoBex.Common.Business
{
    public class TemplateBrowseBusiness
    {
        /// <summary>
        /// Returns the catalog for the type, or an empty list when the type has no catalog, the
        /// file is missing or deserialisation yields null.
        /// </summary>
        public static List<TemplateCatalogItem> LoadCatalog(ActionTypeEnum actionType)
        {
            var list = new List<TemplateCatalogItem>();

            string jsonPath = string.Empty;

            switch (actionType)
            {
                case ActionTypeEnum.Signature:
                    jsonPath = PathConstants.SignaturesCatalogJson;
                    break;
                case ActionTypeEnum.Disclaimer:
                    jsonPath = PathConstants.DisclaimersCatalogJson;
                    break;
                default:
                    break;
            }

            if (jsonPath.IsExists())
            {
                string jsonDataStr = FileHelper.Instance.ReadAllText(jsonPath);

                list = JsonHelper.Instance.DeserizalizeObject<List<TemplateCatalogItem>>(jsonDataStr);

                if (list == null)
                    list = new List<TemplateCatalogItem>();
            }
             
            // OrderNum is rewritten to the position in the file, e.g. three items get 1, 2, 3. The
            // OrderBy that follows therefore keeps file order, and any OrderNum values stored in
            // the JSON are ignored.
            var count = 0;
            foreach (var item in list)
            {
                count++;
                item.OrderNum = count;
            }

            list = list.OrderBy(x => x.OrderNum).ToList();

            return list;
        }

        /// <summary>
        /// Renumbers OrderNum from 1 before writing, so a reordered list is saved with numbers
        /// matching its new positions. The items passed in are changed in place, and null is saved
        /// as an empty list.
        /// </summary>
        public static void SaveCatalog(string file, List<TemplateCatalogItem> list)
        {
            if (list == null) list = new List<TemplateCatalogItem>();

            var count = 0;
            foreach (var item in list)
            {
                count++;
                item.OrderNum = count;
            }

            string jsonDataStr = JsonHelper.Instance.SerializeObject(list, false);

            FileHelper.Instance.WriteToFile(file, jsonDataStr);
        }

        /// <summary>
        /// Same type-to-path mapping as LoadCatalog, so keep both switches in step; other types
        /// return an empty string.
        /// </summary>
        public static string GetCatalogFilePath(ActionTypeEnum item)
        {
            var jsonPath = string.Empty;

            switch (item)
            {
                case ActionTypeEnum.Signature:
                    jsonPath = PathConstants.SignaturesCatalogJson;
                    break;
                case ActionTypeEnum.Disclaimer:
                    jsonPath = PathConstants.DisclaimersCatalogJson;
                    break;
                default:
                    break;
            }

            return jsonPath;
        }

        /// <summary>
        /// Reads the file named after the item's RowGuid with the .nc extension from its type's
        /// folder. An unsupported type returns empty before any file access, and a missing file
        /// also returns empty.
        /// </summary>
        public static string LoadTemplateContent(TemplateCatalogItem item)
        {
            var content = string.Empty;
            var folder = string.Empty;

            switch (item.CatalogType)
            {
                case ActionTypeEnum.Signature:
                    folder = PathConstants.SignaturesPath;
                    break;
                case ActionTypeEnum.Disclaimer:
                    folder = PathConstants.DisclaimersPath;
                    break;
                default:
                    return content;
            }

            var filePath = $"{item.RowGuid}.nc".ToAttachPath(folder);
            if (filePath.IsExists())
            {
                content = FileHelper.Instance.ReadAllText(filePath);
            }

            return content;
        }
    }
}
