using System;

namespace Custom.GarraTo.Enums
{
    /// <summary>
    /// Enum livello di log
    /// </summary>
    public enum LogLevelEnum
    {
        /// <summary>
        /// Only two levels exist. Zero means no logging.
        /// </summary>
        None = 0,
        Medium = 1
    }
}
