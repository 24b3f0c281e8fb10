using System.Reflection;

namespace UtilityRTLib
{
    /// <summary>
    /// Printer command codes; parameters follow the code as the call sites format them.
    /// </summary>
    [Obfuscation(Feature = "preserve-identity")]
    public static class CommandList
    {
        // Date, time, versions, state
        public const string CMD_RICHIESTA_DATA_E_ORA = "1001";
        public const string CMD_FIRMWARE_VERSION = "1003";
        public const string CMD_LOGIC_STATUS_RT = "1015";
        public const string CMD_SET_DATA_E_ORA = "4001";

        // Non-fiscal document
        public const string CMD_OPEN_NF_COUPON = "3001";
        public const string CMD_PRINT_NF_ROW = "3002";
        public const string CMD_CLOSE_NF_DOC = "3003";

        // Memory access parameter (read: 8 characters, value at [7]; set: "001" + 0/1)
        public const string CMD_CHECK_MEMORY_ACCESS = "60000040";
        public const string CMD_ACTIVATE_MEMORY_ACCESS = "600000400011";
        public const string CMD_DISACTIVATE_MEMORY_ACCESS = "600000400010";

        // Printer file system
        public const string CMD_FILE_OPEN = "7400";
        public const string CMD_FILE_READ = "7403";
        public const string CMD_FILE_WRITE = "7404";
        public const string CMD_FILE_CLOSE = "7408";
        public const string CMD_WRAPPER_FINDFIRSTFILE = "7410";
        public const string CMD_WRAPPER_FINDNEXTFILE = "7411";
        public const string CMD_WRAPPER_FINDCLOSE = "7412";
        public const string CMD_WRAPPER_FILEREMOVE = "7413";
        public const string CMD_WRAPPER_FILECOPY = "7414";
        public const string CMD_CREATE_DIR = "7415";
        public const string CMD_FISCAL_MEMORY_FREE_AREA = "7420";

        // Lottery reports ({from closure:D4}{to closure:D4}{from ticket:D4}{to ticket:D4})
        public const string CMD_LOTTERY_REPORT_ACCEPTED = "7501";
        public const string CMD_LOTTERY_REPORT_SUSPENDED = "7502";
        public const string CMD_LOTTERY_REPORT_REJECTED = "7503";
        public const string CMD_LOTTERY_DELETE_DISCARDED = "7504";
    }
}
