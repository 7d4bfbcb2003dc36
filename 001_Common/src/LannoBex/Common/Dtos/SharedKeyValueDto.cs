/*
 * Small DTOs: a key and value pair, wrappers around one bool, int or string with default-valued
 * constructors, and a size range labelled in kilobytes.
 */
using LannoBex.Common.Contants;
using System.Linq;


namespace LannoBex.Common.Dtos
{
    public class SharedKeyValueDto
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public override string ToString()
        {
            // A value for which IsNullOrEmpty holds is shown as -empty-, so Key "a" with a null
            // Value prints "a => -empty-".
            var value = Value.IsNullOrEmpty() ? "-empty-" : Value;
            return Key + " => " + value;
        }
    }
    public class SharedBooleanValueDto
    {
        public bool Data { get; set; }
        public SharedBooleanValueDto(bool data = false)
        {
            Data = data;
        }
    }

    public class SharedIntValueDto
    {
        public int Data { get; set; }
        public SharedIntValueDto(int data = 0)
        {
            Data = data;
        }
    }

    public class SharedStringValueDto
    {
        public string Data { get; set; }
        public SharedStringValueDto(string data = "")
        {
            Data = data;
        }
    }

    public class AttachmentSpecificSizeDto
    {
        public long FromSize { get; set; }
        public long ToSize { get; set; }

        public override string ToString()
        {
            // The sizes are printed as stored, with a KB label and no unit conversion.
            return string.Format("from {0} (KB) to {1} (KB)", FromSize, ToSize);
        }
    }
}
