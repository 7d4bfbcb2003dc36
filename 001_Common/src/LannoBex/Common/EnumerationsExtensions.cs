using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace LannoBex.Common
{
    /// <summary>
    /// Enum helpers reading the members' DisplayAttribute.
    /// </summary>
    public static class EnumerationsExtensions
    {
        /// <summary>
        /// The distinct values of T, ordered by DisplayAttribute.Order (members without one last),
        /// then by value.
        /// </summary>
        public static IEnumerable<T> GetOrderedEnumValues<T>()
        {
            // Distinct keeps aliases such as SharedClearType's three names for 1 once. ThenBy
            // compares by underlying value.
            return Enum.GetValues(typeof(T)).Cast<T>().Distinct()
                .OrderBy(x => GetDisplayAttribute(x as Enum)?.GetOrder() ?? int.MaxValue)
                .ThenBy(x => x)
                .ToList();
        }

        /// <summary>
        /// DisplayAttribute.Name of the member, or the member name when it has none.
        /// </summary>
        public static string GetDisplayName(this Enum value)
        {
            return GetDisplayAttribute(value)?.Name ?? Convert.ToString(value);
        }

        private static DisplayAttribute GetDisplayAttribute(Enum value)
        {
            if (value == null)
                return null;
            // An alias value resolves to the one name ToString picks. A combined flag such as "2,
            // 4" matches no member and gives null.
            var member = value.GetType().GetMember(value.ToString()).FirstOrDefault();
            return member?.GetCustomAttributes(typeof(DisplayAttribute), false).OfType<DisplayAttribute>().FirstOrDefault();
        }
    }
}
