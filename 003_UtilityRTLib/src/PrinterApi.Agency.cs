using System;
using UtilityRTLib.Enum;
using UtilityRTLib.Utils;

namespace UtilityRTLib
{
    // SKELETON (issue 5): keys, census, activation, daily totals and events. Bodies to be written.
    public partial class PrinterApi
    {
        public AEResponse performKeyGeneration() { throw new NotImplementedException(); }
        public AEResponse performRestoreCert() { throw new NotImplementedException(); }
        public AEResponse performRealCensimento(string cfTecnico, string pIvaLab) { throw new NotImplementedException(); }
        public AEResponse performFakeCensimento(string cfTecnico, string pIvaLab) { throw new NotImplementedException(); }
        public AEResponse PerformAttivazione(string cfTecnico, string pIvaLab, string cfEsercente, string dataMessaInServizio, bool forza) { throw new NotImplementedException(); }
        public AEResponse performCorrispettivi(AETechActivity techActivity, EnvironmentEnum environment, string s, bool b) { throw new NotImplementedException(); }
        public AEResponse PerformCorrispettivi(AETechActivity techActivity) { throw new NotImplementedException(); }
        public AEResponse performForceZSend(AETechActivity techActivity, EnvironmentEnum environment, string s, bool b) { throw new NotImplementedException(); }
        public AEResponse performExportZFailAsync() { throw new NotImplementedException(); }
        public AEResponse performNotificaEventoSync(bool b, string eventCode, string codice, string descrizione, string x) { throw new NotImplementedException(); }
    }
}
