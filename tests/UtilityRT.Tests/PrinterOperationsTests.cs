/*
 * Exercises PrinterApi's printer commands end to end against the printer on the serial port. Run
 * opens a connection for each test and always closes it afterwards, even when an assertion fails.
 * Lzs builds a synthetic .LZS upgrade image whose version bytes and SHA-256 hash the version and
 * signature checks read. The firmware tests push that image's body through open, send, close and
 * load, in that order. Today reads the printer's own date so that journal exports cover the day
 * the printer records. Two tests open no connection and call only local checks.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using UtilityRTLib;
using UtilityRTLib.Enum;
using UtilityRTLib.Utils;
using Xunit;

namespace UtilityRT.Tests
{
    /// <summary>
    /// PrinterApi's printer operations against the printer stand-in on the serial port.
    /// </summary>
    public class PrinterOperationsTests
    {
        /// <summary>A .LZS file as GlobalLibConst.LZS_HEADER_LENGTH describes it.</summary>
        static byte[] Lzs(byte v1, byte v2, byte v3, byte[] body)
        {
            // The header starts zero-filled; it must be at least 72 bytes long, because the
            // 32-byte hash is copied to offset 40 and CopyTo throws when it does not fit.
            byte[] header = new byte[GlobalLibConst.LZS_HEADER_LENGTH];
            // The twelve bytes land at offsets 28 to 39, so v1, v2 and v3 sit at 36, 37 and 38.
            // With 1, 2, 3 the firmware test expects verifyUpgFileVersion to return 10203.
            new byte[] { 0, 5, 0, 0, 3, 0, 2, 1, v1, v2, v3, 0 }.CopyTo(header, 28);
            // The hash covers header bytes 0 to 39, which include the version bytes, followed by
            // the whole body, and is stored at offsets 40 to 71. Changing a version byte, a stored
            // hash byte or any body byte therefore makes the signature check fail.
            SHA256.HashData(header.Take(40).Concat(body).ToArray()).CopyTo(header, 40);
            return header.Concat(body).ToArray();
        }

        /// <summary>
        /// Each test gets its own connection, so no state carries over on the port between tests.
        /// </summary>
        static void Run(Action<PrinterApi> test)
        {
            PrinterApi printer = LibraryTests.OpenPrinter();
            try
            {
                test(printer);
            }
            finally
            {
                // Closing in finally frees the port when the test body throws, so the next test
                // can open it again.
                printer.CloseConnection();
            }
        }

        /// <summary>The printer's date as ddMMyy.</summary>
        static string Today(PrinterApi printer)
        {
            // Substring throws if the printer's answer is shorter than six characters.
            return printer.sendCommandAndResponse(CommandList.CMD_RICHIESTA_DATA_E_ORA).printerResponse.Substring(0, 6);
        }

        [Fact]
        public void VersionsFiscalIdAndStatusPrinted()
        {
            Run(printer =>
            {
                AEResponse fw = printer.PerformGetFWVersion();
                Assert.True(fw.xmlResponsePresent);
                // The firmware answer is split on spaces, and at least one token must contain a
                // dot.
                Assert.Contains(fw.xmlResponse.Split(' '), token => token.Contains("."));

                Assert.NotEqual("", printer.PerformGetFiscalID().xmlResponse);

                AEResponse status = printer.performGetRTStatus(true);
                Assert.False(status.containsErrors());
                Assert.True(status.xmlResponse.Length > 52);
                // The status was printed with the argument true, so today's journal export must
                // hold its printed heading.
                string day = Today(printer);
                Assert.Contains("STATO STAMPANTE RT", printer.PerformKeExportXML_EJ(day, day).xmlResponse);
            });
        }

        [Fact]
        public void ServiceLifeStepsReachStatusAndFiscalMemory()
        {
            Run(printer =>
            {
                Assert.False(printer.PerformInServizio().containsErrors());
                Assert.False(printer.PerformStartInterventoTecnico().containsErrors());
                string status = printer.performGetRTStatus(false).xmlResponse;
                // The first character is a digit, and subtracting '0' turns it into its number:
                // '3' becomes 3.
                Assert.Equal("IN SERVIZIO", GeneralFunctions.getMachineState(status[0] - '0'));
                Assert.Equal("1", status.Substring(32, 1));

                AEResponse mf = printer.PerformKeExportXML_MF();
                Assert.True(mf.xmlResponsePresent);
                Assert.Contains("IN_SERVIZIO", mf.xmlResponse);
            });
        }

        [Fact]
        public void JournalFoldersFileListAndFileRead()
        {
            Run(printer =>
            {
                Assert.False(printer.PerformInitEJDir().containsErrors());
                AEResponse list = printer.PerformGetFileList("mmc:0:\\XML\\SSL\\SENT");
                Assert.False(list.errorPresent);
                // Assert.Equal compares the arrays element by element, so both the names and their
                // order must match.
                Assert.Equal(new object[] { ".", "..", "CERT_FAIL", "CERT_OK", "CORR_EXPORT", "CORR_FAIL", "CORR_NORESP", "CORR_OK" }, (object[])list.data);
                Assert.True(printer.PerformGetFileList("mmc:0:\\NONE").errorPresent);

                // A write through FSysPrinterUtils followed by a read through performReadFile
                // checks that the two paths round-trip the same text.
                Assert.True(new FSysPrinterUtils(printer).FSysWriteFile("mmc:0:\\XML\\op.xml", "<Corrispettivi/>"));
                AEResponse file = printer.performReadFile("mmc:0:\\XML\\op.xml");
                Assert.True(file.xmlResponsePresent);
                Assert.Equal("<Corrispettivi/>", file.xmlResponse);
            });
        }

        [Fact]
        public void ReportIsPrintedOnTheJournalUntilANewJournal()
        {
            Run(printer =>
            {
                string day = Today(printer);
                // Printing the report writes it into the electronic journal, so the export of the
                // same day contains a Report element.
                Assert.False(printer.PerformPrintReport(PrinterReportType.RT_REPORT_ID_OPER_BYDATE, day, day).containsErrors());
                Assert.Contains("<Report", printer.PerformKeExportXML_EJ(day, day).xmlResponse);
                // Starting a new journal leaves the same-day export without the report that was
                // printed before.
                Assert.False(printer.PerformNewEJ().containsErrors());
                Assert.DoesNotContain("<Report", printer.PerformKeExportXML_EJ(day, day).xmlResponse);
            });
        }

        [Fact]
        public void VatVentilationSwitches()
        {
            Run(printer =>
            {
                string before = printer.performGetVatSettings().xmlResponse;
                Assert.False(printer.performSetVatSettings().containsErrors());
                // Each set call flips the setting: any value other than "1" is expected to become
                // "1", and "1" is expected to become "0".
                Assert.Equal(before == "1" ? "0" : "1", printer.performGetVatSettings().xmlResponse);
                // The second call flips the setting back for later tests; its result is not
                // checked.
                printer.performSetVatSettings();
            });
        }

        [Fact]
        public void FirmwareFileSentInBlocksAndLoaded()
        {
            Run(printer =>
            {
                // The body is 120 bytes of i * 7 cast to byte, which wraps modulo 256: i = 40
                // gives 280, stored as 24.
                byte[] file = Lzs(1, 2, 3, Enumerable.Range(0, 120).Select(i => (byte)(i * 7)).ToArray());
                Assert.Equal(10203, printer.verifyUpgFileVersion(file));
                Assert.True(printer.verifyUpgFileSignature(file));

                // as ZSplash sends it: the body in blocks of 50, then its byte sum
                byte[] body = file.Skip(GlobalLibConst.LZS_HEADER_LENGTH).ToArray();
                Assert.False(printer.PerformFwLocalUpdateOpenFile(body.Length).containsErrors());
                // The 120-byte body goes out as blocks of 50, 50 and 20; Take returns fewer bytes
                // for the last block.
                for (int i = 0; i < body.Length; i += 50)
                {
                    byte[] block = body.Skip(i).Take(50).ToArray();
                    Assert.False(printer.PerformFwLocalUpdateSendFile(block, block.Length).containsErrors());
                }
                // The byte sum is taken as a long and masked to its low 32 bits, so the checksum
                // stays in the uint range.
                Assert.False(printer.PerformFwLocalUpdateCloseFile(body.Sum(b => (long)b) & uint.MaxValue).containsErrors());
                Assert.False(printer.PerformFwLocalUpdateLoadFirmware().containsErrors());
            });
        }

        [Fact]
        public void PrinterErrorMarksTheResponseWithTheErrorAndTheCommand()
        {
            Run(printer =>
            {
                // The body {1, 2} sums to 3, so closing with the checksum 4 must fail. The
                // response then carries the printer's error text, the command that failed, the
                // numeric code and its description.
                printer.PerformFwLocalUpdateOpenFile(2);
                printer.PerformFwLocalUpdateSendFile(new byte[] { 1, 2 }, 2);
                AEResponse wrongSum = printer.PerformFwLocalUpdateCloseFile(4);
                Assert.True(wrongSum.containsErrors());
                Assert.True(wrongSum.printerError);
                Assert.Equal("ERR12", wrongSum.printerErrorMessage);
                Assert.Equal("5013", wrongSum.printerErrorCommand);
                Assert.Equal("12", wrongSum.errorCode);
                Assert.Equal(Errors.getErrorDesc(12), wrongSum.errorDescription);
            });
        }

        [Fact]
        public void FirmwareFileWithWrongSignatureOrVersionIsRefused()
        {
            // The connection is never opened; version and signature are checked on the bytes
            // alone.
            PrinterApi printer = new PrinterApi();
            byte[] file = Lzs(1, 2, 3, new byte[100]);
            foreach (int index in new[] { 36, 45 })   // version, signature
            {
                byte[] changed = (byte[])file.Clone();
                // Bumping byte 36 changes the hashed data, and bumping byte 45 changes the stored
                // hash; either way the recomputed hash no longer matches.
                changed[index]++;
                Assert.False(printer.verifyUpgFileSignature(changed));
            }
            // Cut to 50 bytes, the file ends before the stored hash at offsets 40 to 71 is
            // complete, so it is refused.
            Assert.False(printer.verifyUpgFileSignature(file.Take(50).ToArray()));
        }
        [Fact]
        public void NumberAlreadyAsWideAsAskedIsKept()
        {
            // When the number is already as wide as asked, it comes back unchanged and is not
            // padded.
            Assert.Equal("123", GeneralFunctions.getNumberNChars("123", 3));
        }

        [Fact]
        public void CheckDayOpenFollowsThePrinter()
        {
            Run(printer =>
            {
                new LotterySplash(printer, 0).testScontrino();          // a sale opens the day
                Assert.True(printer.checkDayOpen());
                printer.sendCommandAndResponse("8004");   // the printer's daily closure, nothing sent
                Assert.False(printer.checkDayOpen());
            });
        }
    }
}
