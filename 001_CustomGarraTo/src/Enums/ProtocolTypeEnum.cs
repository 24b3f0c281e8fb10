using System;

namespace Custom.GarraTo.Enums
{
    /// <summary>
    /// Enum di tipo di protocollo
    /// </summary>
    public  enum ProtocolTypeEnum
    {
        /// <summary>
        /// Zero is the default value of an unset field.
        /// </summary>
        CustomDLL=0,
        Custom = 1,
        /// <summary>
        /// Standard and Cashlogy name the same read logic (ACK, then the table's reply length).
        /// </summary>
        Standard = 2,
        Cashlogy = 3
    }
}
