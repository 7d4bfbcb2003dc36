/*
 * Wraps one text value; ToString turns a null value into an empty string.
 */
namespace LannoBex.Common.Dtos
{
    public class SharedTextValueDto
    {
        public string Value { get; set; }
        public override string ToString()
        {
            return Value ?? "";
        }
    }
}
