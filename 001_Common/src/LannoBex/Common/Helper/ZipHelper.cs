/*
 * Creates a zip archive from a directory or extracts one into a directory. Either way it returns
 * success or the exception message as a tuple instead of throwing.
 */
using LannoBex.Common.Business;
using LannoBex.Common.Diagnostics;
using LannoBex.Common.Extensions;
using System;
using System.IO.Compression;

namespace LannoBex.Common.Helper
{
    public class ZipHelper : Singleton<ZipHelper>
    {
        public (bool isOk, string message) CreateZip(string sourceDir, string zipPath)
        {
            try
            {
                if (zipPath.IsExists())
                {
                    // An existing archive is deleted first because CreateFromDirectory fails when
                    // the target file exists. A failed delete is ignored here and then shows up as
                    // that failure.
                    try { System.IO.File.Delete(zipPath); } catch { }
                }
                    
                ZipFile.CreateFromDirectory(sourceDir, zipPath);

                return (true, string.Empty);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }
        public (bool isOk, string message) ExtractZip(string extractDir, string zipPath)
        {
            try
            {
                // Throws, and so returns the message, when a file to be extracted already exists
                // in the target directory.
                ZipFile.ExtractToDirectory(zipPath, extractDir);

                return (true, string.Empty);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

    }
}
