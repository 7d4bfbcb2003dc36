/*
 * Plain data holder for license details. It has no constructor logic, so every property starts at
 * its type default.
 */
using System;

namespace LannoBex.Common.Item
{
    public class LicenseInfoItem
    {
        public Guid ProductGuid { get; set; }
        public Guid ProductVersion { get; set; }
        public string CustomerEmail { get; set; }
        public string InstitutionTitle { get; set; }
        public string LicenseKey { get; set; }
        public string Domain { get; set; }
        public DateTime LicenseEndDate { get; set; }
        public int ClientQuata { get; set; }
        public string Status { get; set; }
        public int LicenseType { get; set; }
    }
}
