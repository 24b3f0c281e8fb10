/*
 * Printer models as numbers; UNKNOWN is 0, the enum's default value.
 */
namespace UtilityRTLib.Enum
{
    public enum PrinterModelEnum
    {
        UNKNOWN = 0,
        FUSION = 1,
        SPICE_T = 2,
        GENIUS_13 = 3
    }
}
