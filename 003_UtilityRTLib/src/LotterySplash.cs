using System;
using UtilityRTLib.ResponseApi;
using UtilityRTLib.Utils;

namespace UtilityRTLib
{
    // SKELETON (issue 7)
    public class LotterySplash
    {
        public static int MIN_PACKTO_PROCESS = 0;
        public LotterySplash(PrinterApi printer, int mode) { }
        public LotteryResponse forceSend() { throw new NotImplementedException(); }
        public void setLotteryCode(string code) { throw new NotImplementedException(); }
        public bool? isLotteryEnable() { throw new NotImplementedException(); }
        public bool? isLotteryProgrammed() { throw new NotImplementedException(); }
        public string getActivationDateString() { throw new NotImplementedException(); }
        public APIReadResponse LotteryActivation() { throw new NotImplementedException(); }
        public void lotteryActivationDate(string ddMMyy) { throw new NotImplementedException(); }
        public void LotteryDisactivation() { throw new NotImplementedException(); }
        public bool exportPending() { throw new NotImplementedException(); }
        public void doLottery() { throw new NotImplementedException(); }
        public LotteryResponse testScontrino() { throw new NotImplementedException(); }
        public void testRefound(string z, string doc, string gg, string mm, string aa) { throw new NotImplementedException(); }
        public void testNull(string z, string doc, string gg, string mm, string aa) { throw new NotImplementedException(); }
        public void testWblock() { throw new NotImplementedException(); }
        public void clearFS() { throw new NotImplementedException(); }
    }
}
