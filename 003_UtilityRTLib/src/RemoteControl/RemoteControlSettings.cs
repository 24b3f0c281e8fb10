namespace UtilityRTLib.RemoteControl
{
    // SKELETON (issue 6)
    public static class RemoteControlSettings
    {
        public static string SERVER_PATH_PROD = "";
        public static string SERVER_PATH_TEST = "";
        public static string BASIC_AUTH_USR = "";
        public static string BASIC_AUTH_PWD = "";
        public static string DownDir = "";
        public const int REMOTE_TYPE_FIRMWARE_UPDATE = 1;
        public const int REMOTE_ACTION_STATUS_SENT_BY_SERVER = 2;
        public const int REMOTE_ACTION_STATUS_FWDOWNLOAD = 5;
        public const int REMOTE_ACTION_STATUS_ERROR = 3;
        public const int REMOTE_ACTION_STATUS_OK = 4;
        public const int REMOTE_ACTION_STATUS_WARNING = 6;
        public const int REMOTE_ACTION_STATUS_ABORT = 8;
    }
}
