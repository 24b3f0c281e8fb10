using System;

namespace Custom.GarraTo.Enums
{
    /// <summary>
    /// Enum di tipo di Canale di comunicazione
    /// </summary>
    public enum ComunicationTypeEnum
    {
        RS232 = 0,
        Ethernet = 1,
        USB = 2
    }
}
