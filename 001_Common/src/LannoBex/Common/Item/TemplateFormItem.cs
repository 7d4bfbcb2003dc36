/*
 * Pairs a template name with its body text.
 */
namespace LannoBex.Common.Item
{
    public class TemplateFormItem
    {
        public string TemplateName { get; set; }
        public string Body { get; set; }
    }
}
