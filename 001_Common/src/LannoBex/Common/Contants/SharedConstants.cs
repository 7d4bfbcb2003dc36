/*
 * Holds fixed names for the transport agent, services, assemblies, tool executables and web sites,
 * plus event ids. The fields are public static but neither const nor readonly, so any code can
 * reassign them at run time.
 */
namespace LannoBex.Common.Contants
{
    public static class SharedConstants
    {
        public static string TransportAgentName = "LannoBex";
        public static string CompanyFolder = "Telrilix Bilisim";
        public static string MSExchangeTransportName = "MSExchangeTransport";
        public static string ConfigServiceName = "LannoBexConfigService";
        public static string LannoBexTransportDll = "LannoBex.Transport.dll";
        public static string ProductWebSite = "https://product.example";
        public static string DocsProductWebSite = "https://docs.product.example";
        public static string ToolMessageTrackingLog = "LannoBex.Tool.MessageTrackingLog.exe";
        public static string ToolMailboxPhotoArchive = "LannoBex.Tool.MailboxPhotoExport.exe";
        public static string ToolActiveDirectoryPhotoExport = "LannoBex.Tool.ActiveDirectoryPhotoExport.exe";
        /// <summary>
        /// Event ids by severity: 0 information, 1 warning, 2 error.
        /// </summary>
        public static int EventId_Information = 0;
        public static int EventId_Warning = 1;
        public static int EventId_Error = 2;
    }
}
