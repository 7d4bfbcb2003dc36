/*
 * Builds every file and folder path the program uses, once, in the static constructor that runs on
 * first access to any member. Folder paths and a few JSON files come from relative names joined to
 * the application path from AppHelper. Most JSON, log, image and HTML files are then built from
 * those folders, and last each folder under Data is created. The fields are plain static fields
 * filled once, so reassigning a folder later does not move the files built from it.
 */
using System.IO;

namespace LannoBex.Common.Contants
{
    public static class PathConstants
    {
        public static string DataPath;
        public static string SignaturesPath;
        public static string DisclaimersPath;
        public static string FileLogPath;
        public static string ImagesPath;
        public static string UserPhotosPath;
        public static string ADUserPhotosPath;
        public static string HtmlEditorPath;
        public static string AssetsPath;
        public static string TempPath;
        public static string LdapSettingsJson;
        public static string TransportConvertedItemSettingsJson;
        public static string AppSettingsJson;
        public static string HistoryStorageJson;
        public static string HelpLinksJson;
        public static string AllContainerModelJson;
        public static string SignaturesCatalogJson;
        public static string DisclaimersCatalogJson;
        public static string VCardsJson;
        public static string LicenseJson;
        public static string NCAttributesJson;
        public static string NCConditionalFieldsJson;
        public static string NCFunctionsJson;
        public static string NCDivHtmlJson;
        public static string NCDivTextJson;
        public static string DiscoverServersJson;
        public static string NCExludeSendersJson;
        public static string GlobalErrorLog;
        public static string UILog;
        public static string UIErrorLog;
        public static string TransportAgentLog;
        public static string TransportAgentErrorLog;
        public static string ConfigServiceLog;
        public static string ConfigServiceErrorLog;
        public static string LogoFile;
        public static string IndexBaseHtml;
        public static string IndexHtml;
        /// <summary>
        /// Any exception thrown here, for example while creating a folder, makes the type unusable:
        /// every later access to PathConstants throws TypeInitializationException.
        /// </summary>
        static PathConstants()
        {
            // Each relative name is joined to the base path given as the argument, and the
            // application path is fetched again for each line.
            DataPath = "Data".ToAttachPath(Singleton<AppHelper>.Instance.GetAppPath());
            SignaturesPath = @"Data\Signatures".ToAttachPath(Singleton<AppHelper>.Instance.GetAppPath());
            DisclaimersPath = @"Data\Disclaimers".ToAttachPath(Singleton<AppHelper>.Instance.GetAppPath());
            FileLogPath = @"Data\Logs".ToAttachPath(Singleton<AppHelper>.Instance.GetAppPath());
            ImagesPath = @"Data\Images".ToAttachPath(Singleton<AppHelper>.Instance.GetAppPath());
            UserPhotosPath = @"Data\UserPhotos".ToAttachPath(Singleton<AppHelper>.Instance.GetAppPath());
            ADUserPhotosPath = @"Data\ADUserPhotos".ToAttachPath(Singleton<AppHelper>.Instance.GetAppPath());
            HtmlEditorPath = @"Data\HtmlEditor".ToAttachPath(Singleton<AppHelper>.Instance.GetAppPath());
            AssetsPath = @"Data\Assets".ToAttachPath(Singleton<AppHelper>.Instance.GetAppPath());

            // The temp folder comes from Path.GetTempPath, lies outside Data and is not created
            // below.
            TempPath = Path.GetTempPath();

            LdapSettingsJson = @"Data\LdapSettings.json".ToAttachPath(Singleton<AppHelper>.Instance.GetAppPath());
            TransportConvertedItemSettingsJson = @"Data\TransportConvertedItem.json".ToAttachPath(Singleton<AppHelper>.Instance.GetAppPath());

            AppSettingsJson = @"Data\AppSettings.json".ToAttachPath(Singleton<AppHelper>.Instance.GetAppPath());

            HistoryStorageJson = @"Data\HistoryStorage.json".ToAttachPath(Singleton<AppHelper>.Instance.GetAppPath());

            HelpLinksJson = @"Data\HelpLinks.json".ToAttachPath(Singleton<AppHelper>.Instance.GetAppPath());

            // From here on, paths are built from DataPath, SignaturesPath, DisclaimersPath,
            // FileLogPath, ImagesPath and HtmlEditorPath, so those must be assigned above first.
            // Signatures and disclaimers both use a file named Catalog.json, told apart only by
            // their folders.
            AllContainerModelJson = "AllContainerModel.json".ToAttachPath(DataPath);
            SignaturesCatalogJson = "Catalog.json".ToAttachPath(SignaturesPath);
            DisclaimersCatalogJson = "Catalog.json".ToAttachPath(DisclaimersPath);

            VCardsJson = "VCards.json".ToAttachPath(DataPath);

            LicenseJson = "License.json".ToAttachPath(DataPath);

            NCAttributesJson = "NCAttributes.json".ToAttachPath(DataPath);
            NCConditionalFieldsJson = "NCConditionalFields.json".ToAttachPath(DataPath);
            NCFunctionsJson = "NCFunctions.json".ToAttachPath(DataPath);
            NCDivHtmlJson = "NCDivHtml.json".ToAttachPath(DataPath);
            NCDivTextJson = "NCDivText.json".ToAttachPath(DataPath);

            DiscoverServersJson = "DiscoverServers.json".ToAttachPath(DataPath);

            NCExludeSendersJson = "NCExludeSenders.json".ToAttachPath(DataPath);

            // The log file names are fixed here, and their folder is created at the end of the
            // constructor.
            GlobalErrorLog = "GlobalErrorLog.txt".ToAttachPath(FileLogPath);
            UILog = "LannoBex.Console.UI.log".ToAttachPath(FileLogPath);
            UIErrorLog = "LannoBex.Console.UI.err.log".ToAttachPath(FileLogPath);
            TransportAgentLog = "LannoBex.Transport.log".ToAttachPath(FileLogPath);
            TransportAgentErrorLog = "LannoBex.Transport.err.log".ToAttachPath(FileLogPath);
            ConfigServiceLog = "LannoBex.WinService.Config.log".ToAttachPath(FileLogPath);
            ConfigServiceErrorLog = "LannoBex.WinService.Config.err.log".ToAttachPath(FileLogPath);

            LogoFile = "companyLogo.jpg".ToAttachPath(ImagesPath);

            // Both HTML files sit in the HtmlEditor folder; only the folder is created below, not
            // the files.
            IndexBaseHtml = "indexBase.html".ToAttachPath(HtmlEditorPath);
            IndexHtml = "index.html".ToAttachPath(HtmlEditorPath);


            // Folders are created only after every path string is set, and only the nine listed
            // here. No JSON, log or HTML file is created, so code that reads them, such as
            // LoadParameters, checks that the file exists first.
            DataPath.ToCreateDirectory();
            SignaturesPath.ToCreateDirectory();
            DisclaimersPath.ToCreateDirectory();
            FileLogPath.ToCreateDirectory();
            ImagesPath.ToCreateDirectory();
            UserPhotosPath.ToCreateDirectory();
            ADUserPhotosPath.ToCreateDirectory();
            HtmlEditorPath.ToCreateDirectory();
            AssetsPath.ToCreateDirectory();
        }
    }
}
