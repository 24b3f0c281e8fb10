using System;

namespace UtilityRTLib.Eventi
{
    // SKELETON (issue 5)
    public class AEEvent
    {
        public const string FUORI_SERVIZIO_CODE = "FS";
        public const string DISATTIVAZIONE_CODE = "DA";
        public const string DISMISSIONE_CODE = "DI";
        public static AEEvent getEvent(string code) { throw new NotImplementedException(); }
        public string getEventCode() { throw new NotImplementedException(); }
    }
}
