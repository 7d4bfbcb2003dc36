/*
 * Copies PowerShell result objects into plain typed items by reflection. ToMap<T> on a PSObject
 * creates a T through its parameterless constructor. For each public property of T whose type is
 * one of the handled kinds, it reads the PSObject property with the same name and converts it. The
 * object overload first wraps any other object in a PSObject, so an item that is already mapped
 * can be copied onto another type the same way.
 */
using LannoBex.Common.Business;
using LannoBex.Common.Contants;
using LannoBex.Common.Interface;
using LannoBex.Common.Item;
using System;
using System.Linq;
using System.Management.Automation;
using System.Reflection;

namespace LannoBex.Common.Helper
{
    public static class NCExchangeHelperExtensions
    {
        /// <summary>
        /// 将PowerShell结果对象转换为指定类型
        /// </summary>
        public static T ToMap<T>(this PSObject psObject)
        {
            var mapped = Activator.CreateInstance<T>();
            foreach (var prop in typeof(T).GetProperties())
            {
                // Each property is handled on its own. A missing or null source, an unhandled type
                // such as an enum or Nullable<T>, or a conversion that throws leaves only that
                // property at its default, and the remaining properties still map.
                try
                {
                    switch (prop.PropertyType.Name.ToLowerEng())
                    {
                        case "int64":
                        case "long":
                            if (psObject.Properties[prop.Name]?.Value == null) break;
                            // Convert.ToInt64 accepts strings and other numeric types, so "42"
                            // becomes 42. A value out of range throws and is swallowed by the
                            // catch.
                            prop.SetValue(mapped, Convert.ToInt64(psObject.Properties[prop.Name].Value));
                            break;

                        case "int32":
                        case "int":
                            if (psObject.Properties[prop.Name]?.Value == null) break;
                            prop.SetValue(mapped, Convert.ToInt32(psObject.Properties[prop.Name].Value));
                            break;

                        case "bool":
                        case "boolean":
                            if (psObject.Properties[prop.Name]?.Value == null) break;
                            prop.SetValue(mapped, Convert.ToBoolean(psObject.Properties[prop.Name].Value));
                            break;

                        case "string":
                            if (psObject.Properties[prop.Name]?.Value == null) break;
                            // A list such as Recipients is joined into its addresses.
                            var value = psObject.Properties[prop.Name].Value;
                            prop.SetValue(mapped, value is System.Collections.IEnumerable list && !(value is string) ? string.Join(", ", list.Cast<object>()) : Convert.ToString(value));
                            break;

                        case "datetime":
                            if (psObject.Properties[prop.Name]?.Value == null) break;
                            prop.SetValue(mapped, Convert.ToDateTime(psObject.Properties[prop.Name].Value));
                            break;

                        case "byte[]":
                            if (psObject.Properties[prop.Name]?.Value != null)
                            {
                                // The value is cast, not converted, so anything that is not
                                // already a byte array throws and leaves the property unset.
                                prop.SetValue(mapped, (byte[])psObject.Properties[prop.Name].Value);
                            }
                            break;
                    }
                }
                catch
                {
                }
            }
            return mapped;
        }

        /// <summary>
        /// Copies the properties of any object (for example an item already mapped) onto a new T.
        /// </summary>
        public static T ToMap<T>(this object item)
        {
            // A PSObject passed in as object is used directly. Anything else is wrapped, so its
            // public properties can be read by name.
            return (item as PSObject ?? new PSObject(item)).ToMap<T>();
        }
    }
}
