/*
 * Pairs a template form item with its catalog entry.
 */
namespace LannoBex.Common.Item
{
    public class TemplateFormModel
    {
        public TemplateFormItem formItem { get; set; }
        public TemplateCatalogItem catalogItem { get; set; }
    }
}
