using System;
using System.Reflection;

namespace UtilityRTLib.Eventi
{
    /// <summary>
    /// An event of the device notified to the tax agency: out of service, deactivation or
    /// decommissioning, with the reason codes each one takes (the codes the events dialog offers).
    /// </summary>
    [Obfuscation(Feature = "preserve-identity")]
    public class AEEvent
    {
        public const string FUORI_SERVIZIO_CODE = "FS";
        public const string DISATTIVAZIONE_CODE = "DA";
        public const string DISMISSIONE_CODE = "DI";

        private string eventCode;
        private string[] reasonCodes;

        private AEEvent(string eventCode, params string[] reasonCodes)
        {
            this.eventCode = eventCode;
            this.reasonCodes = reasonCodes;
        }

        /// <summary>
        /// The event of the code given, null for an unknown code.
        /// </summary>
        public static AEEvent getEvent(string code)
        {
            switch (code)
            {
                case FUORI_SERVIZIO_CODE:
                    return new AEEvent(code, "00600", "00601", "00607", "00608");
                case DISATTIVAZIONE_CODE:
                    return new AEEvent(code, "00601", "00603", "00604");
                case DISMISSIONE_CODE:
                    return new AEEvent(code, "00601", "00606", "00609");
            }
            return null;
        }

        public string getEventCode()
        {
            return eventCode;
        }

        public bool isReasonCode(string reasonCode)
        {
            return Array.IndexOf(reasonCodes, reasonCode) >= 0;
        }
    }
}
