using System.IO;
using UtilityRTLib.Utils;

namespace UtilityRTLib.RemoteControl
{
    /// <summary>
    /// Settings of the maker's remote-control server and the codes of its actions. The server
    /// paths (base URLs ending with '/') and the basic-auth credentials are settings (environment
    /// variables RT_MAKER_URL, RT_MAKER_TEST_URL, RT_MAKER_USER, RT_MAKER_PASSWORD).
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "preserve-identity")]
    public static class RemoteControlSettings
    {
        public static string SERVER_PATH_PROD = GlobalLibConst.Setting("RT_MAKER_URL", "http://127.0.0.1:5080/");
        public static string SERVER_PATH_TEST = GlobalLibConst.Setting("RT_MAKER_TEST_URL", SERVER_PATH_PROD);
        public static string BASIC_AUTH_USR = GlobalLibConst.Setting("RT_MAKER_USER", "utilityrt");
        public static string BASIC_AUTH_PWD = GlobalLibConst.Setting("RT_MAKER_PASSWORD", "");
        /// <summary>
        /// Folder of the downloaded firmware files, ending with a separator.
        /// </summary>
        public static string DownDir = Path.Combine(GlobalLibConst.USER_DATA_FILES, "Download") + Path.DirectorySeparatorChar;

        /// <summary>
        /// Action types.
        /// </summary>
        public const int REMOTE_TYPE_FIRMWARE_UPDATE = 1;

        /// <summary>
        /// Action statuses. Still pending (DBSqliteManager.getRemoteControlPendingActionIdList:
        /// 1, 2, 5, 7, 9): sent by the server, firmware downloaded. Outcomes: the others.
        /// </summary>
        public const int REMOTE_ACTION_STATUS_SENT_BY_SERVER = 2;
        public const int REMOTE_ACTION_STATUS_ERROR = 3;
        public const int REMOTE_ACTION_STATUS_OK = 4;
        public const int REMOTE_ACTION_STATUS_FWDOWNLOAD = 5;
        public const int REMOTE_ACTION_STATUS_WARNING = 6;
        public const int REMOTE_ACTION_STATUS_ABORT = 8;
    }
}
