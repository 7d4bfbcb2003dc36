/*
 * Wraps the outcome of a PowerShell call as a success flag, typed data, a message, a numeric code
 * and the error records.
 */
using System.Collections.Generic;
using System.Management.Automation;

namespace LannoBex.Common.Helper
{
    public class PowerShellResultItem<T>
    {
        public bool IsOk { get; set; }
        public T Data { get; set; }
        public string Message { get; set; }
        public int ProcessCode { get; set; }
        public List<ErrorRecord> ErrorRecord { get; set; }
        /// <summary>
        /// Defaults to success, an empty message and code 0. Neither constructor sets ErrorRecord,
        /// so it stays null unless a caller assigns it.
        /// </summary>
        public PowerShellResultItem()
        {
            IsOk = true;
            Data = default(T);
            Message = string.Empty;
            ProcessCode = 0;
        }

        public PowerShellResultItem(bool isOk, T data, string message = "", int processCode = 0)
        {
            IsOk = isOk;
            Data = data;
            Message = message;
            ProcessCode = processCode;
        }
    }
}
