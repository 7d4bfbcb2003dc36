/*
 * Writes a list of objects to a comma-separated text file. Each public instance property of T
 * becomes one column, named in a header row, and each list item becomes one row. Returns true once
 * the file has been written. Returns false when there is nothing to write, or when any step
 * throws.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace LannoBex.Common.Helper
{
    public class CsvHelper
    {
        public static bool ExportToCsv<T>(List<T> data, string filePath)
        {
            // Returns before touching the disk, so a null or empty list never creates or truncates
            // the target file.
            if (data == null || !data.Any())
                return false;

            try
            {
                // The same property array drives the header and every row, so column order stays
                // aligned whatever order reflection returns.
                var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
                if (properties.Length == 0)
                    return false;

                // StreamWriter replaces any existing file at this path. The using block disposes
                // it, which flushes the rows, before true is returned.
                using (var writer = new StreamWriter(filePath))
                {
                    writer.WriteLine(string.Join(",", properties.Select(p => p.Name)));

                    foreach (var item in data)
                    {
                        var values = properties.Select(p =>
                        {
                            var value = p.GetValue(item);
                            if (value == null) return "";
                            return EscapeCsv(value.ToString());
                        });
                        writer.WriteLine(string.Join(",", values));
                    }
                }

                return true;
            }
            catch
            {
                // Any exception, such as an IO error or a property getter throwing, ends up here.
                // Rows written before the failure may remain in the file.
                return false;
            }
        }

        private static string EscapeCsv(string value)
        {
            // Example: a value of say "hi", ok becomes "say ""hi"", ok": inner quotes are doubled
            // and the whole value is quoted. A value with none of these three characters is
            // written unchanged.
            if (value.Contains(",") || value.Contains("\"") || value.Contains("\n"))
            {
                value = value.Replace("\"", "\"\"");
                return $"\"{value}\"";
            }
            return value;
        }
    }
}
