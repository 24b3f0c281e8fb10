/*
 * Tests the library's tax-agency flows end to end: key generation, census, activation, sending
 * daily totals, failure and spooling, certificate restore and event notices. Each test gets a
 * fresh PrinterApi, which the constructor initialises and connects over the serial port named by
 * RT_SERIAL, and which Dispose disconnects again. Most tests first call NewDevice to reach a
 * censused or active state. They then check the response fields and the files the library leaves
 * in the printer's folders, which they read through FSysPrinterUtils.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using UtilityRTLib;
using UtilityRTLib.Enum;
using UtilityRTLib.Eventi;
using UtilityRTLib.Utils;
using Xunit;

namespace UtilityRT.Tests
{
    /// <summary>
    /// Keys, census, activation, daily totals and events through PrinterApi, against the printer
    /// stand-in and the tax agency replacement.
    /// </summary>
    public class AgencyTests : IDisposable
    {
        const string CF_TECNICO = "RSSMRA80A01H501U", PIVA_LAB = "12345678903", CF_ESERCENTE = "BNCLRA85M41F205C";
        readonly PrinterApi printer = new PrinterApi();
        readonly FSysPrinterUtils fs;

        public AgencyTests()
        {
            printer.InitLibrary();
            // The test cannot start unless the link opens with error code 0, so a missing or wrong
            // RT_SERIAL fails every test here.
            Assert.Equal(0, printer.OpenConnection(57600, 8, StopBits.One, Parity.None, LinkTests.Env("RT_SERIAL"), Handshake.None, false, false).errorCode);
            fs = new FSysPrinterUtils(printer);
        }

        public void Dispose()
        {
            printer.CloseConnection();
        }

        /// <summary>New keys on the printer, the census and, if asked, the activation.</summary>
        void NewDevice(bool activate)
        {
            Assert.False(printer.performKeyGeneration().containsErrors());
            Assert.False(printer.performRealCensimento(CF_TECNICO, PIVA_LAB).containsErrors());
            // The census alone leaves the device censused but not active, which
            // SecondCensusIsAConflictAsCensimentoPageReadsIt relies on.
            if (activate)
                Assert.False(printer.PerformAttivazione(CF_TECNICO, PIVA_LAB, CF_ESERCENTE, "01/02/2024", false).containsErrors());
        }

        /// <summary>
        /// Takes the number between the first Progressivo tags and pads it to four digits, so
        /// "&lt;Progressivo&gt;12&lt;/Progressivo&gt;" gives "0012", the form used in the filed Z
        /// and E names.
        /// </summary>
        static string Progressivo(AEResponse response)
        {
            string x = response.xmlResponse;
            int start = x.IndexOf("<Progressivo>") + "<Progressivo>".Length;
            return int.Parse(x.Substring(start, x.IndexOf("</Progressivo>") - start)).ToString("0000");
        }

        [Fact]
        public void KeysCensusAndActivationLeaveTheCertificateOnThePrinter()
        {
            NewDevice(true);
            string local = Path.Combine(GlobalLibConst.USER_DATA_FILES, "cert", "device.crt");
            // Deleting the local certificate makes the comparison prove that the restore brought
            // it back from the printer, byte for byte.
            byte[] issued = File.ReadAllBytes(local);
            File.Delete(local);
            Assert.False(printer.performRestoreCert().containsErrors());
            Assert.Equal(issued, File.ReadAllBytes(local));
        }

        [Fact]
        public void NewKeysDropTheCertificate()
        {
            NewDevice(true);
            // Regenerating the keys after activation leaves no certificate that matches, so the
            // restore must fail with error_cert.
            Assert.False(printer.performKeyGeneration().containsErrors());
            AEResponse restore = printer.performRestoreCert();
            Assert.True(restore.containsErrors());
            Assert.Equal(Errors.error_cert, restore.errorDescription);
        }

        [Fact]
        public void AcceptedDailyTotalsAreFiledOnThePrinter()
        {
            NewDevice(true);
            AEResponse response = printer.performCorrispettivi(null, EnvironmentEnum.ENVIRONMENT_DAEMON_RT, "", false);
            Assert.False(response.containsErrors(), response.errorDescription);
            Assert.Equal(200, response.httpRespCode);
            Assert.Equal(0, response.spoolCounter);
            string n = Progressivo(response);
            // An accepted send files the closure as Z plus the number and the agency's answer as E
            // plus the same number, with outcome code 0.
            Assert.Contains("Z" + n + ".xml", fs.FSysGetFileList(GlobalLibConst.SSL_DIR_SENT_CORR_OK));
            Assert.Contains("<Codice>0</Codice>", fs.FSysReadFile(GlobalLibConst.SSL_DIR_SENT_CORR_OK + "\\E" + n + ".xml"));
        }

        [Fact]
        public void TotalsOfADeactivatedDeviceAreFiledAsFailedThenExported()
        {
            NewDevice(true);
            // Deactivating first makes the agency refuse the totals (403, code 7), so they land in
            // the failed folder.
            Assert.False(printer.performNotificaEventoSync(false, AEEvent.DISATTIVAZIONE_CODE, "00603", "Cessione", null).containsErrors());
            AEResponse response = printer.performCorrispettivi(null, EnvironmentEnum.ENVIRONMENT_DAEMON_RT, "", false);
            Assert.Equal(403, response.httpRespCode);
            Assert.Equal("7", response.errorCode);
            // The last Z file in the failed folder must be among the names the export returns, and
            // it must move from the failed folder to the export folder.
            string failed = fs.FSysGetFileList(GlobalLibConst.SSL_DIR_SENT_CORR_FAIL).FindLast(n => n.StartsWith("Z"));
            Assert.Contains((object)failed, (object[])printer.performExportZFailAsync().data);
            Assert.DoesNotContain(failed, fs.FSysGetFileList(GlobalLibConst.SSL_DIR_SENT_CORR_FAIL));
            Assert.Contains(failed, fs.FSysGetFileList(GlobalLibConst.SSL_DIR_SENT_CORR_EXPORT));
        }

        [Fact]
        public void EventOfAnActiveDeviceIsRecorded()
        {
            NewDevice(true);
            AEResponse response = printer.performNotificaEventoSync(false, AEEvent.FUORI_SERVIZIO_CODE, "00607", "Malfunzionamento", null);
            Assert.False(response.containsErrors(), response.errorDescription);
            Assert.Equal(200, response.httpRespCode);
            // a reason code of another event is refused before sending
            Assert.Equal(Errors.error_input_parameter, printer.performNotificaEventoSync(false, AEEvent.FUORI_SERVIZIO_CODE, "00606", "x", null).errorDescription);
        }

        [Fact]
        public void SecondCensusIsAConflictAsCensimentoPageReadsIt()
        {
            NewDevice(false);
            AEResponse response = printer.performRealCensimento(CF_TECNICO, PIVA_LAB);
            Assert.True(response.containsErrors());
            Assert.Equal(Constants.HTTP_RESPONSE_CONFLICT, response.httpRespCode);
            Assert.Contains(Int32.Parse(response.errorCode), new[] { 1, 4, 14, 15, 16 });
        }

        [Fact]
        public void ClosureWithNoAnswerWaitsUntilTheForcedSend()
        {
            NewDevice(true);
            string url = PrinterApi.AGENCY_URL_PROD;
            // The production URL is static and shared, so it is pointed at a loopback port to make
            // the send fail and is restored in finally, so that it cannot leak into other tests.
            PrinterApi.AGENCY_URL_PROD = "http://127.0.0.1:1/";
            AEResponse response;
            try
            {
                response = printer.performCorrispettivi(null, EnvironmentEnum.ENVIRONMENT_DAEMON_RT, "", false);
                Assert.True(printer.performFakeCensimento("123", "123").containsErrors());
            }
            finally
            {
                PrinterApi.AGENCY_URL_PROD = url;
            }
            Assert.True(response.containsErrors());
            Assert.Equal(1, response.spoolCounter);
            // The same fake census that failed while the URL pointed nowhere must succeed once the
            // URL is restored.
            Assert.False(printer.performFakeCensimento("123", "123").containsErrors());
            response = printer.performForceZSend(null, EnvironmentEnum.SERVER_SANDBOX, "", false);
            Assert.False(response.containsErrors(), response.errorDescription);
            // The forced send empties the spool, dropping the counter from 1 to 0.
            Assert.Equal(0, response.spoolCounter);
        }

        [Fact]
        public void InvalidTechnicianCodesAreRefusedBeforeSending()
        {
            // Each code differs from the valid one only in its last character, so the library's
            // own check refuses it.
            Assert.Equal(Errors.error_cf_invalid, printer.performRealCensimento("RSSMRA80A01H501X", PIVA_LAB).errorDescription);
            Assert.Equal(Errors.error_piva_invalid, printer.performRealCensimento(CF_TECNICO, "12345678900").errorDescription);
        }
    }
}
