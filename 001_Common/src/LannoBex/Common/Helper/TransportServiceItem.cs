/*
 * Holds one transport service's message tracking log settings and pipeline tracing settings;
 * sizes, ages and paths stay as text, switches as bools.
 */
namespace LannoBex.Common.Helper
{
    public class TransportServiceItem
    {
        public string Name { get; set; }
        public bool MessageTrackingLogEnabled { get; set; }
        public string MessageTrackingLogMaxAge { get; set; }
        public string MessageTrackingLogMaxDirectorySize { get; set; }
        public string MessageTrackingLogMaxFileSize { get; set; }
        public string MessageTrackingLogPath { get; set; }
        public bool MessageTrackingLogSubjectLoggingEnabled { get; set; }
        public bool PipelineTracingEnabled { get; set; }
        public string PipelineTracingPath { get; set; }
        public string PipelineTracingSenderAddress { get; set; }
    }
}
