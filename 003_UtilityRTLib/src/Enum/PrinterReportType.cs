/*
 * Names three printer report kinds, with fixed integer values 0, 1 and 2.
 */
namespace UtilityRTLib.Enum
{
    public enum PrinterReportType
    {
        RT_REPORT_STATO_MF = 0,
        RT_REPORT_ID_FAILED = 1,
        RT_REPORT_ID_OPER_BYDATE = 2
    }
}
