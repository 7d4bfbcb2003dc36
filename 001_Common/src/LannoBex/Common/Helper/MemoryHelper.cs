/*
 * Estimates in bytes how much memory a key and value take. It uses fixed sizes for primitive
 * types, two bytes per character plus one pointer for strings, and a single pointer for every
 * other object. The figure is a rough estimate, not a measurement.
 */
using System;

namespace LannoBex.Common.Helper
{
    public static class MemoryHelper
    {
        /// <summary>
        /// 计算键值对的内存大小（字节）
        /// </summary>
        public static long CalculateKeyValuePairSize<TKey, TValue>(TKey key, TValue value)
        {
            long keySize = CalculateObjectSize(key);
            long valueSize = CalculateObjectSize(value);
            // One pointer is added per entry. For example, in a 64-bit process with the int key 5
            // and the value "abc", the total is 4 + (6 + 8) + 8 = 26.
            long overheadSize = IntPtr.Size; // 估算哈希表条目开销

            return keySize + valueSize + overheadSize;
        }

        /// <summary>
        /// 计算单个对象的内存大小（字节）
        /// </summary>
        public static long CalculateObjectSize(object obj)
        {
            if (obj == null) return 0;

            // Objects that are neither primitive nor strings, including value types such as
            // DateTime, count as one pointer, and their fields are not added.
            Type type = obj.GetType();

            // 处理基本数据类型
            if (type.IsPrimitive) return GetPrimitiveSize(type);

            // 处理字符串
            if (obj is string str) return 2 * str.Length + IntPtr.Size; // UTF-16编码

            // 处理引用类型
            return IntPtr.Size; // 仅计算对象引用大小
        }

        /// <summary>
        /// 获取基本数据类型的大小（字节）
        /// </summary>
        private static long GetPrimitiveSize(Type type)
        {
            // Primitive types not listed here, such as IntPtr, fall through to 0.
            if (type == typeof(bool)) return 1;
            if (type == typeof(byte) || type == typeof(sbyte)) return 1;
            if (type == typeof(char)) return 2;
            if (type == typeof(short) || type == typeof(ushort)) return 2;
            if (type == typeof(int) || type == typeof(uint)) return 4;
            if (type == typeof(long) || type == typeof(ulong)) return 8;
            if (type == typeof(float)) return 4;
            if (type == typeof(double)) return 8;
            if (type == typeof(decimal)) return 16;

            // 默认大小
            return 0;
        }
    }
}
