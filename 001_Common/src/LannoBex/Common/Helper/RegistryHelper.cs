/*
 * Reads, writes and deletes named values under one fixed key in the 64-bit view of
 * HKEY_LOCAL_MACHINE, opening and disposing the key on each call. Errors are caught rather than
 * thrown: GetValue reports them through RegistryResult, SetValue through a (bool, T) tuple and
 * DeleteValue through a bool. The key is opened, never created, so writes and deletes fail when it
 * is absent.
 */
using Microsoft.Win32;
using System;

namespace LannoBex.Common.Helper
{
    /// <summary>
    /// The (ok, value) pair GetValue returns, read as Succeeded/Value or exists/value, or
    /// deconstructed.
    /// </summary>
    public struct RegistryResult<T>
    {
        public bool Succeeded { get; }
        public T Value { get; }
        public bool exists => Succeeded;
        public T value => Value;

        public RegistryResult(bool succeeded, T val)
        {
            Succeeded = succeeded;
            Value = val;
        }

        public void Deconstruct(out bool succeeded, out T val)
        {
            succeeded = Succeeded;
            val = Value;
        }

        /// <summary>
        /// Lets GetValue return tuple literals such as (true, defVal).
        /// </summary>
        public static implicit operator RegistryResult<T>((bool, T) result) => new RegistryResult<T>(result.Item1, result.Item2);
    }

    public class RegistryHelper : Singleton<RegistryHelper>
    {
        public readonly string BasePath = @"SOFTWARE\Telrilix Bilisim\LannoBex";
        /// <summary>
        /// Succeeded is true, with defVal returned, when the key or the value is missing. It is
        /// false only when something throws, such as a failed cast.
        /// </summary>
        public RegistryResult<T> GetValue<T>(string isim, T defVal = default)
        {
            try
            {
                var path = BasePath ?? "";
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(path, false))
                {
                    if (key is not null)
                    {
                        var value = key.GetValue(isim);
                        if (value is null)
                            return (true, defVal);
                        // A DWORD value comes back as a boxed int, so GetValue<long> on it throws
                        // here, and the catch returns (false, defVal).
                        return (true, (T)value);
                    }

                    return (true, defVal);
                }
            }
            catch (Exception)
            {
                return (false, defVal);
            }
        }

        public (bool, T) SetValue<T>(string isim, T val)
        {
            try
            {
                var path = BasePath ?? "";
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(path, true))
                {
                    if (key is not null)
                    {
                        // SetValue picks the registry kind from the runtime type. An int becomes a
                        // DWORD, while a long such as 5 is stored as the string "5" and later
                        // reads back as a string.
                        key.SetValue(isim, val);
                        return (true, val);
                    }
                    else
                    {
                        return (false, val);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the missing-key case, an exception returns default(T), not val.
                return (false, default);
            }
        }

        public bool DeleteValue(string isim)
        {
            try
            {
                var path = BasePath ?? "";
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(path, true))
                {
                    if (key is not null)
                    {
                        // Deleting a value that does not exist throws ArgumentException, which the
                        // catch turns into false.
                        key.DeleteValue(isim);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
