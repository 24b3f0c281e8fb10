using System;
using System.IO;
using System.Reflection;
using UtilityRTLib.Enum;

namespace UtilityRTLib.Utils
{
    /// <summary>
    /// Library-wide settings and shared state. Values that differ per machine are read once from
    /// environment variables, with a plain default.
    /// </summary>
    [Obfuscation(Feature = "preserve-identity")]
    public static class GlobalLibConst
    {
        /// <summary>
        /// Folder of utilityrt.sqlite and Log\ (setting UTILITYRT_DATA_FILES), by default the
        /// program's Documents\UtilityRT.
        /// </summary>
        public static string USER_DATA_FILES = Setting("UTILITYRT_DATA_FILES",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "UtilityRT"));

        /// <summary>
        /// Busy flag of the shared SQLite connection (DBSqliteManager.openConn/closeConn).
        /// </summary>
        public static volatile bool dbOccupied = false;

        /// <summary>
        /// Production or TEST (setting RT_ENVIRONMENT, Production by default): TEST chooses the
        /// maker's test server and shows the lottery test screen.
        /// </summary>
        public static EnvironmentEnum ENVIRONMENT = System.Enum.Parse<EnvironmentEnum>(Setting("RT_ENVIRONMENT", "Production"));
        public static PrinterModelEnum PRINTER_MODEL = PrinterModelEnum.FUSION;
        public static string factoryType = "CUSTOM";

        /// <summary>
        /// Version of the daily totals' XML (6 or 7), updated from the printer.
        /// </summary>
        public static int versioneCorr = 6;
        public static int printerColumnNumber = 44;
        public static string googleHost = Setting("UTILITYRT_PING_HOST", "www.google.com");
        public static bool fwModelVersionForceCkeck = true;
        /// <summary>
        /// Header of a .LZS firmware file, the body follows: 0-27 name (ASCII, zero-padded); 28-39
        /// release, bytes of value 0-9 and 0-99: 28-29 day, 31-32 month, 34-35 year (2 digits),
        /// 36-38 version v1 v2 v3, 30/33/39 zero; 40-71 signature, the SHA-256 of bytes 0-39
        /// followed by the body.
        /// </summary>
        public static int LZS_HEADER_LENGTH = 72;

        public static string SSL_DIR_SENT_CERT_OK = "mmc:0:\\XML\\SSL\\SENT\\CERT_OK";
        public static string SSL_DIR_SENT_CERT_FAIL = "mmc:0:\\XML\\SSL\\SENT\\CERT_FAIL";
        public static string SSL_DIR_SENT_CORR_OK = "mmc:0:\\XML\\SSL\\SENT\\CORR_OK";
        public static string SSL_DIR_SENT_CORR_FAIL = "mmc:0:\\XML\\SSL\\SENT\\CORR_FAIL";
        public static string SSL_DIR_SENT_CORR_NORESP = "mmc:0:\\XML\\SSL\\SENT\\CORR_NORESP";
        public static string SSL_DIR_SENT_CORR_EXPORT = "mmc:0:\\XML\\SSL\\SENT\\CORR_EXPORT";

        /// <summary>
        /// Reads a setting from the environment, or gives the default.
        /// </summary>
        public static string Setting(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
