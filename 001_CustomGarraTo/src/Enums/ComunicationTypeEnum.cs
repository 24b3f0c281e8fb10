using System;

namespace Custom.GarraTo.Enums
{
    namespace Custom.GarraTo.Enums
    {
        /// <summary>
        /// Enum di tipo di Canale di comunicazione
        /// </summary>
        public enum ComunicationTypeEnum
        {
            /// <summary>
            /// Reference this as Custom.GarraTo.Enums.Custom.GarraTo.Enums.ComunicationTypeEnum
            /// because of the nested namespace.
            /// </summary>
            RS232 = 0,
            Ethernet = 1,
            USB = 2
        }
    }
}
