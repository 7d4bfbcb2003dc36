/*
 * Appends timestamped lines to one log file and renames that file to a backup once it grows past a
 * size limit or was last written before today. The constructor runs a first rotation check. Each
 * WriteLog call then blocks on WriteLogAsync, which takes a lock shared by all instances, rechecks
 * rotation, appends one UTF-8 line and can mirror the text to the event log. Write and rotation
 * failures go to EventLogHelper.WriteError instead of reaching the caller.
 */
using LannoBex.Common.Business;
using LannoBex.Common.Extensions;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LannoBex.Common.Helper
{
    public class FileLogHelper
    {
        /// <summary>
        /// Static with a count of 1, so only one write runs at a time across every FileLogHelper in
        /// the process, even for different paths.
        /// </summary>
        static readonly SemaphoreSlim fileSemaphore = new SemaphoreSlim(1, 1);

        string logFile { get; set; }
        public FileLogHelper(string logFile)
        {
            this.logFile = logFile;
            this.EnsureRotation();
        }

        private async Task WriteLogAsync(string strLog, bool useEventLog = false, EventLogEntryType eventLogEntryType = EventLogEntryType.Information, int eventId = 0)
        {
            try
            {
                await fileSemaphore.WaitAsync().ConfigureAwait(false);

                // Checked on every write inside the lock, so a file that crossed the size limit or
                // the day boundary since the last write is moved aside first, and FileMode.Append
                // then starts a new file.
                EnsureRotation();

                using (var fileStream = new FileStream(logFile, FileMode.Append, FileAccess.Write, FileShare.Read))
                using (var writer = new StreamWriter(fileStream, new UTF8Encoding(false)))
                {
                    var timestamp = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                    await writer.WriteLineAsync($"[{timestamp}] {strLog}").ConfigureAwait(false);

                    // Both flushes run before disposal and inside the lock, so the line is in the
                    // file before the next writer appends.
                    await writer.FlushAsync().ConfigureAwait(false);
                    await fileStream.FlushAsync().ConfigureAwait(false);
                }

                if (useEventLog)
                {
                    EventLogHelper.WriteLog(strLog, eventLogEntryType, eventId);
                }
            }
            catch (Exception ex)
            {
                EventLogHelper.WriteError($"FileLogHelper WriteLogAsync failed: {ex}");
            }
            finally
            {
                fileSemaphore.Release();
            }
        }
        public void WriteLog(string strLog, bool useEventLog = false, EventLogEntryType eventLogEntryType = EventLogEntryType.Information, int eventId = 0)
        {
            WriteLogAsync(strLog, useEventLog, eventLogEntryType, eventId).GetAwaiter().GetResult();
        }

        private void EnsureRotation()
        {
            try
            {
                if (!this.logFile.IsExists()) return;

                var info = new FileInfo(this.logFile);

                // The 1024L factors widen the product to long, so a limit of 5 becomes 5,242,880
                // bytes without int overflow; the file rotates only when strictly larger.
                bool sizeExceeded = (info.Length > SharedMemory.LogSizeInMB * 1024L * 1024L);
                bool isOld = info.LastWriteTime.Date < DateTime.Now.Date;

                if (sizeExceeded || isOld)
                {
                    var extension = this.logFile.GetExtension();
                    var name = this.logFile.GetFileNameWithoutExtension();

                    var now = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss").ToFixFileName("-");

                    var newFileName = $"{name}_{now}_backup.{extension.CropStart(".")}";
                    var newLoca = System.IO.Path.GetDirectoryName(this.logFile);

                    var newPath = newFileName.ToAttachPath(newLoca);
                    FileHelper.Instance.MoveFile(this.logFile, newPath);
                }
            }
            catch (Exception ex)
            {
                EventLogHelper.WriteError($"FileLogHelper EnsureRotation failed: {ex}");
            }
        }
    }
}
