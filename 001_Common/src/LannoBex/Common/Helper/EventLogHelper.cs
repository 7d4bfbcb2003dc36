/*
 * Writes messages to the Windows event log under one source name from SharedConstants. A static
 * constructor prepares that log once, setting its size from SharedMemory.EventLogSize and letting
 * old entries be overwritten. WriteWarning and WriteError pass a fixed event id from
 * SharedConstants to WriteLog. Every failure is swallowed, so logging never throws back to
 * callers.
 */
using LannoBex.Common.Business;
using LannoBex.Common.Contants;
using System.Diagnostics;

namespace LannoBex.Common.Helper
{
    public class EventLogHelper
    {
        /// <summary>
        /// Runs once, before the first call to any static member. If the source cannot be created
        /// or the log cannot be changed, the error is dropped and the log keeps its existing
        /// settings.
        /// </summary>
        static EventLogHelper()
        {
            try
            {
                // SharedMemory.EventLogSize is multiplied by 1024 before it is assigned to
                // MaximumKilobytes.
                var maximumKilobytes = SharedMemory.EventLogSize * 1024;
                if (!EventLog.SourceExists(SharedConstants.TransportAgentName))
                {
                    EventLog.CreateEventSource(SharedConstants.TransportAgentName, SharedConstants.TransportAgentName);
                }

                using (var eventLog = new EventLog(SharedConstants.TransportAgentName))
                {
                    eventLog.MaximumKilobytes = maximumKilobytes;
                    // With OverwriteAsNeeded, the retention-days argument is ignored, so zero here
                    // has no effect.
                    eventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 0);
                }
            }
            catch { }
        }

        public static void WriteLog(string message, EventLogEntryType logEntryType = EventLogEntryType.Information, int eventId = 0)
        {
            try
            {
                // The source is checked again on each write, so logging still works if the static
                // constructor could not create it.
                if (!EventLog.SourceExists(SharedConstants.TransportAgentName))
                {
                    EventLog.CreateEventSource(SharedConstants.TransportAgentName, SharedConstants.TransportAgentName);
                }
                EventLog.WriteEntry(SharedConstants.TransportAgentName, message, logEntryType, eventId);
            }
            catch { }
        }

        public static void WriteWarning(string message)
        {
            WriteLog(message, EventLogEntryType.Warning, SharedConstants.EventId_Warning);
        }

        public static void WriteError(string message)
        {
            WriteLog(message, EventLogEntryType.Error, SharedConstants.EventId_Error);
        }
    }
}
