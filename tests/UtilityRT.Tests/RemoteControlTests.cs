using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using UtilityRTLib;
using UtilityRTLib.Enum;
using UtilityRTLib.RemoteControl;
using UtilityRTLib.ResponseApi;
using UtilityRTLib.Service;
using UtilityRTLib.Utils;
using UtilityRTLib.WebAPI;
using UtilityRTLib.WebAPI.dao;
using Xunit;

namespace UtilityRT.Tests
{
    /// <summary>
    /// Remote control, firmware download and installation, census checks and the daily closure,
    /// through the library against the printer stand-in, the agency replacement and the maker's
    /// server stand-in.
    /// </summary>
    public class RemoteControlTests
    {
        /// <summary>
        /// A single client is shared by all tests, and the helpers block on .Result instead of
        /// awaiting.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();

        /// <summary>GET (body null) or POST a JSON body to the maker's server stand-in.</summary>
        static JsonNode Maker(string route, object body = null)
        {
            // The route is appended as it stands to the base address taken from RT_MAKER_URL.
            string url = LinkTests.Env("RT_MAKER_URL") + route;
            // A null body makes a GET; any other body is serialised with System.Text.Json and
            // POSTed.
            HttpResponseMessage answer = body == null ? Http.GetAsync(url).Result
                : Http.PostAsync(url, new StringContent(JsonSerializer.Serialize(body))).Result;
            // The reply is parsed whatever its HTTP status; JsonNode.Parse throws if the reply is
            // not JSON.
            return JsonNode.Parse(answer.Content.ReadAsStringAsync().Result);
        }

        static JsonNode HeldAction(int id)
        {
            // Single throws unless exactly one held action has this id.
            return Maker("admin/state")["Actions"].AsArray().Single(a => (int)a["Id"] == id);
        }

        /// <summary>
        /// A firmware update action held by the server; the stand-in makes its .LZS file.
        /// </summary>
        static JsonNode HoldFirmwareAction(int id, string serial, string version = "9.8.7")
        {
            // Id doubles as NewFwVersionId. The server's JSON reply is returned, and callers read
            // the DownloadUrl of the generated file from it.
            return Maker("admin/action", new
            {
                Id = id, SerialNumber = serial, TypeId = RemoteControlSettings.REMOTE_TYPE_FIRMWARE_UPDATE, NewFwVersionId = id, NewFwVersionDescription = version,
                FileName = "Aggiornamento firmware " + version, AgentData1 = "RSSMRA80A01H501U", AgentData2 = "12345678903",
                TechActInfo = version + "|2024-03-05T10:20:00", FirmwareVersion = version, FirmwareSize = 1234
            });
        }

        /// <summary>
        /// Runs once, before the first test of the class touches the database.
        /// </summary>
        static RemoteControlTests()
        {
            // as the program starts: the database at its current version
            DBSqliteManager db = new DBSqliteManager();
            db.updateDB();
            db.closeConn();
        }

        static RemoteControlUpdateAction Stored(int id)
        {
            // Every lookup uses its own connection, which finally closes even when the lookup
            // throws.
            DBSqliteManager db = new DBSqliteManager();
            try
            {
                return db.getRemoteControlUpdateActionById(id);
            }
            finally
            {
                db.closeConn();
            }
        }

        static int ClosedPort()
        {
            // Port 0 lets the system pick a free loopback port. Once the listener is stopped
            // nothing accepts on that port, so a later connection to it fails.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>New keys, census and activation: a device whose totals the agency accepts.</summary>
        internal static void ActiveDevice(PrinterApi printer)
        {
            // The order matters: keys first, then the census, then activation, which leaves the
            // device able to send accepted totals.
            Assert.False(printer.performKeyGeneration().containsErrors());
            Assert.False(printer.performRealCensimento("RSSMRA80A01H501U", "12345678903").containsErrors());
            Assert.False(printer.PerformAttivazione("RSSMRA80A01H501U", "12345678903", "BNCLRA85M41F205C", "01/02/2024", false).containsErrors());
        }

        static BackgroundWorker Worker()
        {
            // BackgroundWorker throws InvalidOperationException from ReportProgress unless
            // WorkerReportsProgress is true.
            return new BackgroundWorker { WorkerReportsProgress = true };
        }

        [Fact]
        public void ClosureSendsTheTotalsAndTheStatusThenInstallsTheFirmwareTheServerOffers()
        {
            PrinterApi printer = LibraryTests.OpenPrinter();
            try
            {
                // the highest id of the downloaded actions the tests leave, so the installation takes it
                HoldFirmwareAction(4716, "99MEX000001", "9.8.6");
                // Without activation the agency would not accept the closure's totals.
                ActiveDevice(printer);
                ZSplash zSplash = new ZSplash(printer, 0, 0, EnvironmentEnum.ENVIRONMENT_DAEMON_RT);
                AEResponse closure = zSplash.initZSplash();
                Assert.False(closure.containsErrors(), closure.errorDescription + closure.printerErrorMessage);
                Assert.Equal(200, closure.httpRespCode);   // the totals, accepted by the agency

                // the closure posted the device status; the action came back with it and was downloaded
                Assert.Equal(RemoteControlSettings.REMOTE_ACTION_STATUS_FWDOWNLOAD, Stored(4716).getStatusId());
                // The downloaded file must be byte-for-byte what the server serves. The id is
                // padded to eight digits, so 4716 becomes FUSION_00004716.lzs.
                byte[] served = Http.GetByteArrayAsync((string)HeldAction(4716)["DownloadUrl"]).Result;
                Assert.Equal(served, File.ReadAllBytes(RemoteControlSettings.DownDir + "FUSION_00004716.lzs"));
                Assert.True(closure.updatePresent);

                // as ChiusuraPage installs it
                AEResponse installed = zSplash.PerformFwLocalUpdate(Worker());
                Assert.False(installed.containsErrors(), installed.errorDescription + installed.printerErrorMessage);
                DBSqliteManager db = new DBSqliteManager();
                // The test records the OK outcome itself, using the action id that ZSplash kept
                // from the closure.
                db.updateRemoteControlActionItem(zSplash.getRemoteControlActionData().getId(), RemoteControlSettings.REMOTE_ACTION_STATUS_OK, "");
                db.closeConn();
                Assert.Equal(RemoteControlSettings.REMOTE_ACTION_STATUS_OK, Stored(4716).getStatusId());
                // The held version 9.8.6 reads back from the printer as FUSION 9.08.06.
                Assert.Equal("FUSION 9.08.06", printer.PerformGetFWVersion().xmlResponse);
            }
            finally
            {
                printer.CloseConnection();
            }
        }

        [Fact]
        public void FirmwarePageInstallsAFirmwareFile()
        {
            PrinterApi printer = LibraryTests.OpenPrinter();
            try
            {
                JsonNode held = HoldFirmwareAction(4712, "99MEX000912");
                string file = RemoteControlSettings.DownDir + "FUSION_00004712.lzs";
                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(RemoteControlSettings.DownDir);
                File.WriteAllBytes(file, Http.GetByteArrayAsync((string)held["DownloadUrl"]).Result);

                ActiveDevice(printer);
                AEResponse installed = new ZSplash(printer, 0, 0, EnvironmentEnum.NONE).PerformFwUpdate(Worker(), file, "RSSMRA80A01H501U", "12345678903");
                Assert.False(installed.containsErrors(), installed.errorDescription + installed.printerErrorMessage);
                // the totals that follow tell the technician's activity, cut from the extended version
                string x = installed.xmlResponse;
                // 13 is the length of "<Progressivo>". For <Progressivo>7</Progressivo> the cut
                // gives "7", which parses to 7 and formats as "0007", naming Z0007.xml.
                string z = int.Parse(x.Substring(x.IndexOf("<Progressivo>") + 13, x.IndexOf("</Progressivo>") - x.IndexOf("<Progressivo>") - 13)).ToString("0000");
                Assert.Contains("Versione 01.00.05 del 05/03/2021 - Dichiarazione n. 0123 del 05/03/2021",
                    new FSysPrinterUtils(printer).FSysReadFile(GlobalLibConst.SSL_DIR_SENT_CORR_OK + "\\Z" + z + ".xml"));
                Assert.Equal("FUSION 9.08.07", printer.PerformGetFWVersion().xmlResponse);
            }
            finally
            {
                printer.CloseConnection();
            }
        }

        [Fact]
        public void CensusChecksAskTheServerForOldPrinters()
        {
            PrinterApi printer = LibraryTests.OpenPrinter();
            try
            {
                // a printer the server was not told about: no old printer, census, its status kept
                string fiscalUuid = printer.PerformGetFiscalID().xmlResponse;
                CensusFunction cfn = new CensusFunction(printer);
                // Before the server knows this printer, its factory date does not count as earlier
                // than November 2018.
                Assert.False(cfn.checkPrinterDateFactoryBeforeNov18(cfn.getPrinterDateFactory()));
                Assert.False(printer.performKeyGeneration().containsErrors());
                Assert.False(printer.performRealCensimento("RSSMRA80A01H501U", "12345678903").containsErrors());
                // An error code of 0 means the status update went through, and the server now
                // lists the printer as CENSITO.
                Assert.Equal(0, CensusFunction.updatePrinterStatusSer(fiscalUuid).errorCode);
                Assert.Equal("CENSITO", (string)Maker("admin/state")["Printers"][fiscalUuid]["status"]);

                // Substring(14) drops the 14-character prefix "serial_number|" to leave the serial
                // number.
                string serial = new FSysPrinterUtils(printer).FSysReadFilePrnStatusAsArray().Single(l => l.StartsWith("serial_number|")).Substring(14);
                // A factory date of 31/10/2018 makes the date check true, and doIT true makes
                // checkPrinterDoIT true.
                Maker("admin/printer", new { serialNumber = serial, dateFactory = "31/10/2018", fiscalUUID = fiscalUuid, doIT = true });
                Assert.True(cfn.checkPrinterDateFactoryBeforeNov18(cfn.getPrinterDateFactory()));
                CensusResponse check = cfn.callServerPrinterSer(fiscalUuid);
                Assert.Equal(0, check.errorCode);
                Assert.True(cfn.checkPrinterDoIT(check));

                // At 01/11/2018 the date check turns false, and doIT false makes checkPrinterDoIT
                // false.
                Maker("admin/printer", new { serialNumber = serial, dateFactory = "01/11/2018", fiscalUUID = fiscalUuid, doIT = false });
                Assert.False(cfn.checkPrinterDateFactoryBeforeNov18(cfn.getPrinterDateFactory()));
                Assert.False(cfn.checkPrinterDoIT(cfn.callServerPrinterSer(fiscalUuid)));
                // An id the server does not know comes back with errorCode 404 instead of
                // throwing.
                Assert.Equal(404, cfn.callServerPrinterSer("sconosciuto").errorCode);
            }
            finally
            {
                printer.CloseConnection();
            }
        }

        [Fact]
        public void LicenceIsSwitchedOffWhenTheServerRefusesIt()
        {
            PrinterApi printer = LibraryTests.OpenPrinter();
            try
            {
                ClassUpdateDeviceStatus device = new ClassUpdateDeviceStatus();
                device.setserial_number("99MEX000001");
                device.setfw_class_law("2");
                // Setting the licence to 1 must return 0 before the server is asked.
                Assert.Equal(0, printer.PerformFwLicenceSet(1));
                Check4FirmwareResponse refused = new Check4FirmwareFunction(printer).callServerPrinterSer(device);
                // The refusal comes back as an error code from 8000 to 8099, with target class 2
                // matching the fw_class_law that was sent.
                Assert.InRange(refused.getErrorCode(), 8000, 8099);
                Assert.Equal(2, refused.getValue().getTargetClass());
                Assert.Equal('0', printer.performGetRTStatus(false).xmlResponse[3]);   // the licence bit
            }
            finally
            {
                printer.CloseConnection();
            }
        }

        [Fact]
        public void StatusPostToAServerThatDoesNotAnswerThrows()
        {
            // The production path is static and shared, so it is saved here and restored in
            // finally for the other tests.
            string saved = RemoteControlSettings.SERVER_PATH_PROD;
            PrinterApi printer = LibraryTests.OpenPrinter();
            try
            {
                RemoteControlSettings.SERVER_PATH_PROD = "http://127.0.0.1:" + ClosedPort() + "/";
                RemoteControlFunction rcf = new RemoteControlFunction(printer);
                // The remote-control post lets the WebException escape, while both census calls
                // return null when the server cannot be reached.
                Assert.ThrowsAny<WebException>(() => rcf.callServerPrinterSer(rcf.getPrinterRemoteStatus()));
                Assert.Null(new CensusFunction(printer).callServerPrinterSer("x"));
                Assert.Null(CensusFunction.updatePrinterStatusSer("x"));
            }
            finally
            {
                RemoteControlSettings.SERVER_PATH_PROD = saved;
                printer.CloseConnection();
            }
        }

        [Fact]
        public void StatusPostCarriesAccentedRetailerText()
        {
            PrinterApi printer = LibraryTests.OpenPrinter();
            DBSqliteManager db = new DBSqliteManager();
            // The accented characters are written as escapes, and the preference is reset to "" in
            // finally.
            db.updateRemoteServicePreferencesValue("RetailerDescription", "Caff\u00e8 Citt\u00e0");
            db.closeConn();
            try
            {
                RemoteControlFunction rcf = new RemoteControlFunction(printer);
                RemoteControlDeviceStatus status = rcf.getPrinterRemoteStatus();
                rcf.callServerPrinterSer(status);
                // The server stores each posted status under its serial number and must hold the
                // text with its accents intact.
                Assert.Equal("Caff\u00e8 Citt\u00e0", (string)Maker("admin/state")["Statuses"][status.getSerial_number()]["retailer_description"]);
            }
            finally
            {
                db = new DBSqliteManager();
                db.updateRemoteServicePreferencesValue("RetailerDescription", "");
                db.closeConn();
                printer.CloseConnection();
            }
        }

        [Fact]
        public void OutcomesOfTheActionsGoToTheServerInTheBackground()
        {
            // Both actions are held on the server and stored locally as downloaded, but only 4714
            // is then given an outcome.
            HoldFirmwareAction(4714, "99MEX000914");
            HoldFirmwareAction(4715, "99MEX000914");
            DBSqliteManager db = new DBSqliteManager();
            foreach (int id in new[] { 4714, 4715 })
            {
                RemoteControlUpdateAction action = new RemoteControlUpdateAction();
                action.setId(id);
                action.setTypeId(RemoteControlSettings.REMOTE_TYPE_FIRMWARE_UPDATE);
                action.setStatusId(RemoteControlSettings.REMOTE_ACTION_STATUS_FWDOWNLOAD);
                db.insertRemoteControlActionItem(action);
            }
            db.updateRemoteControlActionItem(4714, RemoteControlSettings.REMOTE_ACTION_STATUS_OK, "installato");
            db.closeConn();

            // Sending runs in the background, so the loop below polls the database for the sent
            // flag.
            PrintManagerRemoteActionService.ThreadControlPresenzaAzione();
            // The loop makes at most 100 polls 100 ms apart, about ten seconds, and stops as soon
            // as the flag is set.
            for (int i = 0; i < 100 && Stored(4714).getSentToServer() == 0; i++)
                Thread.Sleep(100);
            Assert.Equal(1, Stored(4714).getSentToServer());
            // The server must have received both the OK status and the note "installato" recorded
            // for 4714.
            Assert.Equal(RemoteControlSettings.REMOTE_ACTION_STATUS_OK, (int)HeldAction(4714)["StatusId"]);
            Assert.Equal("installato", (string)HeldAction(4714)["Note"]);
            // a pending action is no outcome yet
            Assert.Equal(0, Stored(4715).getSentToServer());
        }
    }
}
