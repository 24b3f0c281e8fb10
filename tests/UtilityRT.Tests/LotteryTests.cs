/*
 * Runs the receipts lottery through LotterySplash, and once through a ZSplash closure, from
 * printing to sending. Each test opens the printer with LibraryTests.OpenPrinter, clears the
 * lottery file and spool, and prints receipts with the test helpers. It then sends them and
 * compares the local spool in the SQLite database with the printer's accepted, suspended and
 * rejected counts. Settings changed along the way, the static LOTTERY_SERVER and the stored
 * send-after flag, are put back in finally.
 */
using System;
using System.Collections.Generic;
using UtilityRTLib;
using UtilityRTLib.Dao;
using UtilityRTLib.Enum;
using UtilityRTLib.Utils;
using Xunit;

namespace UtilityRT.Tests
{
    /// <summary>
    /// The receipts lottery through LotterySplash, against the printer stand-in and the tax agency's
    /// replacement. Each test starts from an empty lottery file and spool (clearFS).
    /// </summary>
    public class LotteryTests
    {
        /// <summary>
        /// Opens and closes its own manager on each call so the database is not held open between
        /// library calls. The -1 status returns items whatever their status, since the tests read
        /// TMP_WROTE, PROCESSING and SENT items through it.
        /// </summary>
        static List<LotterySpoolItem> Spool()
        {
            DBSqliteManager db = new DBSqliteManager();
            List<LotterySpoolItem> items = db.getLotteryRemoteSpool(0, -1);
            db.closeConn();
            return items;
        }

        /// <summary>The page's report/delete command over every closure and document: the records it counts.</summary>
        static string Records(PrinterApi printer, string command)
        {
            // The printer answers with a 4-digit count, such as "0008".
            return printer.sendCommandAndResponse(command + "0000999900009999").printerResponse;
        }

        [Fact]
        public void TestReceiptsAreReadSentAndRemovedAsAccepted()
        {
            PrinterApi printer = LibraryTests.OpenPrinter();
            try
            {
                // Key generation and registration with a fiscal code and VAT number must both
                // succeed before receipts can be sent.
                Assert.False(printer.performKeyGeneration().containsErrors());
                Assert.False(printer.performRealCensimento("RSSMRA80A01H501U", "12345678903").containsErrors());
                LotterySplash lottery = new LotterySplash(printer, 0);
                lottery.clearFS();
                lottery.setLotteryCode("TSTXYZ01");
                lottery.testWblock();
                lottery.testScontrino();
                lottery.testScontrino();
                // The refund's document number and date return on the spooled item: "0002" as
                // NumTicketRA "2", and 15/03/24 as "00000015032024", six zeros then day, month and
                // four-digit year.
                lottery.testRefound("0001", "0002", "15", "03", "24");
                lottery.doLottery();

                // 8 accepted; those older than the five before the newest answered one are removed
                List<LotterySpoolItem> kept = Spool();
                Assert.Equal(6, kept.Count);
                Assert.All(kept, item => Assert.Equal("AC", item.getResponseCode()));
                Assert.All(kept, item => Assert.Equal(LotterySpoolItem.SENT, item.getStatus()));
                // The refund, printed last, is the last item in the list.
                LotterySpoolItem refund = kept[kept.Count - 1];
                Assert.Equal(LotteryTicketType.REFUND, refund.getOperationType());
                Assert.Equal("2", refund.getNumTicketRA());
                Assert.Equal("00000015032024", refund.getDateTimeRAString());
                // the outcome is on the printer's records too
                Assert.Equal("0008", Records(printer, CommandList.CMD_LOTTERY_REPORT_ACCEPTED));
                Assert.Equal("0000", Records(printer, CommandList.CMD_LOTTERY_REPORT_SUSPENDED));
            }
            finally
            {
                printer.CloseConnection();
            }
        }

        [Fact]
        public void WithSendAfterTheClosureOnTheClosureSendsThePrintersNewReceipts()
        {
            PrinterApi printer = LibraryTests.OpenPrinter();
            DBSqliteManager db;
            try
            {
                RemoteControlTests.ActiveDevice(printer);
                LotterySplash lottery = new LotterySplash(printer, 0);
                lottery.clearFS();
                lottery.setLotteryCode("TSTXYZ02");
                lottery.testScontrino();
                lottery.testScontrino();
                db = new DBSqliteManager();
                // The flag is stored in the database, so finally resets it for later tests.
                db.updLotterySendAfter(true);
                db.closeConn();

                // With send-after set, the closure itself sends the two receipts: both come back
                // "AC" with no doLottery or forceSend call.
                AEResponse closure = new ZSplash(printer, 0, 0, EnvironmentEnum.ENVIRONMENT_DAEMON_RT).initZSplash();
                // The second argument is the failure message: the error description followed by
                // the printer's message.
                Assert.False(closure.containsErrors(), closure.errorDescription + closure.printerErrorMessage);
                Assert.Equal(2, Spool().Count);
                Assert.All(Spool(), item => Assert.Equal("AC", item.getResponseCode()));
                Assert.Equal("0002", Records(printer, CommandList.CMD_LOTTERY_REPORT_ACCEPTED));
            }
            finally
            {
                // A fresh manager is opened here so the flag is reset even when the try block
                // failed before opening one.
                db = new DBSqliteManager();
                db.updLotterySendAfter(false);
                db.closeConn();
                printer.CloseConnection();
            }
        }

        [Fact]
        public void ARefusedReceiptIsKeptWithItsCode()
        {
            PrinterApi printer = LibraryTests.OpenPrinter();
            try
            {
                LotterySplash lottery = new LotterySplash(printer, 0);
                lottery.clearFS();
                // With this code the receipt is refused: it ends SENT with response code LT01, and
                // the printer counts one rejected.
                lottery.setLotteryCode("tst-1");
                lottery.testScontrino();

                // fewer than MIN_PACKTO_PROCESS: read and taken, not packed
                lottery.doLottery();
                Assert.Equal(LotterySpoolItem.TMP_WROTE, Spool()[0].getStatus());
                Assert.Equal("0001", Records(printer, CommandList.CMD_LOTTERY_REPORT_SUSPENDED));

                // forceSend sends despite the minimum; spoolCounter 0 means nothing is left
                // pending afterwards.
                AEResponse res = (AEResponse)lottery.forceSend();
                Assert.False(res.containsErrors());
                Assert.Equal(0, res.spoolCounter);
                LotterySpoolItem item = Assert.Single(Spool());
                Assert.Equal("LT01", item.getResponseCode());
                Assert.Equal(LotterySpoolItem.SENT, item.getStatus());
                Assert.Equal("0001", Records(printer, CommandList.CMD_LOTTERY_REPORT_REJECTED));
            }
            finally
            {
                printer.CloseConnection();
            }
        }

        [Fact]
        public void LotteryIsProgrammedAtADateEnabledAndDisabled()
        {
            PrinterApi printer = LibraryTests.OpenPrinter();
            try
            {
                LotterySplash lottery = new LotterySplash(printer, 0);
                // "010130" reads back as "01/01/30". A date sets the lottery programmed but not
                // enabled, immediate activation enables it and clears programmed, and deactivation
                // clears both.
                Assert.Equal(0, lottery.lotteryActivationDate("010130").errorCode);
                Assert.False(lottery.isLotteryEnable());
                Assert.True(lottery.isLotteryProgrammed());
                Assert.Equal("01/01/30", lottery.getActivationDateString());

                Assert.Equal(0, lottery.LotteryActivation().errorCode);
                Assert.True(lottery.isLotteryEnable());
                Assert.False(lottery.isLotteryProgrammed());

                Assert.Equal(0, lottery.LotteryDisactivation().errorCode);
                Assert.False(lottery.isLotteryEnable());
                Assert.False(lottery.isLotteryProgrammed());
            }
            finally
            {
                printer.CloseConnection();
            }
        }

        [Fact]
        public void ForceSendWithNothingToSendAndWithNoAnswer()
        {
            PrinterApi printer = LibraryTests.OpenPrinter();
            // LOTTERY_SERVER is static, so the original is kept and restored in finally.
            string server = LotterySplash.LOTTERY_SERVER;
            try
            {
                LotterySplash lottery = new LotterySplash(printer, 0);
                lottery.clearFS();
                // a service that does not answer: nothing to send makes no call
                LotterySplash.LOTTERY_SERVER = server + "none/";
                AEResponse res = (AEResponse)lottery.forceSend();
                Assert.False(res.containsErrors());
                Assert.Equal(0, res.spoolCounter);

                // a receipt with no answer stays pending, counted
                lottery.testScontrino();
                // The unanswered send sets errorPresent, leaves the item PROCESSING with one send
                // counted, and reports one item in spoolCounter.
                res = (AEResponse)lottery.forceSend();
                Assert.True(res.errorPresent);
                Assert.Equal(1, res.spoolCounter);
                LotterySpoolItem item = Assert.Single(Spool());
                Assert.Equal(LotterySpoolItem.PROCESSING, item.getStatus());
                Assert.Equal(1, item.getSendCounter());

                LotterySplash.LOTTERY_SERVER = server;
                // With the server restored, the same pending item goes through and nothing is left
                // to send.
                res = (AEResponse)lottery.forceSend();
                Assert.False(res.containsErrors());
                Assert.Equal(0, res.spoolCounter);
            }
            finally
            {
                LotterySplash.LOTTERY_SERVER = server;
                printer.CloseConnection();
            }
        }
    }
}
