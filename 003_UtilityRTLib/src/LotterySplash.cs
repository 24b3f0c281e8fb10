using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UtilityRTLib.Dao;
using UtilityRTLib.Log;
using UtilityRTLib.ResponseApi;
using UtilityRTLib.Utils;

namespace UtilityRTLib
{
    /// <summary>
    /// The receipts lottery. The printer appends one record of ROW_LENGTH bytes per lottery receipt to
    /// LOTTERY_FILE and keeps their number in INDEX_FILE (4 bytes, most significant first). This class
    /// reads the new records into the LotteryRemoteSpool table, packs them, sends each package to the
    /// tax agency's lottery service and records each receipt's outcome in the spool and in its record
    /// on the printer, where the printer's lottery reports read it.
    /// Record (ASCII): [0] state ('0' new, '1' taken by this program, 'A' accepted, 'R' refused,
    /// 'D' deleted), [1-5] the service's code, [6] type (LotteryTicketType), [7-10] closure,
    /// [11-14] document, [15-28] ddMMyyyyHHmmss, [29-36] lottery code, [37-47] serial number,
    /// [48-57] amount in cents, [58-61] closure, [62-65] document and [66-73] ddMMyyyy of the
    /// referenced sale (refund and void), the rest blank.
    /// Spool: TMP_TO_WRITE read, TMP_WROTE taken on the printer, TO_SEND packed (ParentID = the
    /// package's last receipt, which keeps the service's answer), PROCESSING sent with no answer
    /// yet, SENT answered; ResponseCode is the receipt's outcome ("AC" accepted, "SC" already
    /// received, otherwise the refusal's code).
    /// </summary>
    [Obfuscation(Feature = "preserve-identity")]
    public class LotterySplash
    {
        /// <summary>
        /// Receipts waiting before doLottery makes a package (forceSend packs any number).
        /// </summary>
        public static int MIN_PACKTO_PROCESS = 5;
        public static string LOTTERY_FILE = "mmc:0:\\LOTTERY\\LOTTERY.DAT";
        public static string INDEX_FILE = "mmc:0:\\LOTTERY\\INDEX.SCN";
        /// <summary>
        /// Base URL of the tax agency's services, the lottery service among them (setting RT_AGENCY_URL).
        /// </summary>
        public static string LOTTERY_SERVER = GlobalLibConst.Setting("RT_AGENCY_URL", "https://servizi.agenziaentrate.gov.it/");
        public const int ROW_LENGTH = 216;

        // Printer commands: the lottery code of the next receipts ({code}), the lottery state (reply
        // {enabled 0/1}{ddMMyy of the programmed activation, 000000 = none}) and its setting (same
        // format), the test receipts: sale, refund and void ({closure:D4}{document:D4}{dd}{MM}{yy}).
        private const string CMD_LOTTERY_SET_CODE = "7505";
        private const string CMD_LOTTERY_GET_STATE = "7506";
        private const string CMD_LOTTERY_SET_STATE = "7507";
        private const string CMD_LOTTERY_TEST_SALE = "9001";
        private const string CMD_LOTTERY_TEST_REFUND = "9002";
        private const string CMD_LOTTERY_TEST_VOID = "9003";
        private const string NO_DATE = "000000";

        private PrinterApi printer;
        private FSysPrinterUtils fs;

        /// <summary>
        /// mode: 0, the only one the program uses.
        /// </summary>
        public LotterySplash(PrinterApi printer, int mode)
        {
            this.printer = printer;
            this.fs = new FSysPrinterUtils(printer);
        }

        #region Lottery settings on the printer

        public void setLotteryCode(string code)
        {
            printer.sendCommandAndResponse(CMD_LOTTERY_SET_CODE + code);
        }

        /// <summary>
        /// null when the printer's state cannot be read.
        /// </summary>
        public bool? isLotteryEnable()
        {
            string state = getLotteryState();
            if (state == null)
                return null;
            return state[0] == '1';
        }

        public bool? isLotteryProgrammed()
        {
            string state = getLotteryState();
            if (state == null)
                return null;
            return !state.Substring(1, 6).Equals(NO_DATE);
        }

        /// <summary>
        /// The programmed activation date as dd/MM/yy, "" when it cannot be read.
        /// </summary>
        public string getActivationDateString()
        {
            string state = getLotteryState();
            if (state == null)
                return "";
            return state.Substring(1, 2) + "/" + state.Substring(3, 2) + "/" + state.Substring(5, 2);
        }

        public APIReadResponse LotteryActivation()
        {
            return setLotteryState("1" + NO_DATE);
        }

        public APIReadResponse lotteryActivationDate(string ddMMyy)
        {
            return setLotteryState("0" + ddMMyy);
        }

        public APIReadResponse LotteryDisactivation()
        {
            return setLotteryState("0" + NO_DATE);
        }

        private string getLotteryState()
        {
            APIReadResponse res = checkPrinterError(printer.sendCommandAndResponse(CMD_LOTTERY_GET_STATE));
            if (res.errorCode != 0 || res.printerResponse.Length < 7)
                return null;
            return res.printerResponse;
        }

        private APIReadResponse setLotteryState(string state)
        {
            return checkPrinterError(printer.sendCommandAndResponse(CMD_LOTTERY_SET_STATE + state));
        }

        /// <summary>
        /// A printer error ("ERRnn") becomes the response's error code, as the callers read it.
        /// </summary>
        private APIReadResponse checkPrinterError(APIReadResponse res)
        {
            if (res.errorCode == 0 && res.printerResponse.StartsWith("ERR"))
            {
                int code;
                int.TryParse(res.printerResponse.Substring(3), out code);
                res.errorCode = code;
                res.errorDesc = Errors.getErrorDesc(code);
            }
            return res;
        }

        #endregion

        #region Sending

        /// <summary>
        /// Reads the printer's new records, packs every waiting receipt and sends what is pending.
        /// spoolCounter: receipts still pending afterwards.
        /// </summary>
        public LotteryResponse forceSend()
        {
            AEResponse res = new AEResponse();
            readRecords();
            pack(1);
            send(res);
            return res;
        }

        /// <summary>
        /// Like forceSend, but packs the waiting receipts only once they are MIN_PACKTO_PROCESS.
        /// </summary>
        public void doLottery()
        {
            readRecords();
            pack(MIN_PACKTO_PROCESS);
            send(new AEResponse());
        }

        /// <summary>
        /// Writes the pending receipts (packed or sent with no answer) to a file in the Export folder,
        /// for sending by other means, and takes them out of the spool.
        /// </summary>
        public bool exportPending()
        {
            bool done = false;
            DBSqliteManager db = new DBSqliteManager();
            try
            {
                List<LotterySpoolItem> pending = db.getLotteryRemoteSpool(0, LotterySpoolItem.TO_SEND);
                pending.AddRange(db.getLotteryRemoteSpool(0, LotterySpoolItem.PROCESSING));
                foreach (LotterySpoolItem item in pending)
                    db.updateLotteryRemoteSpoolStatusRaw(item.getId(), LotterySpoolItem.EXPORT_PACKAGE, -1, null);

                // Receipts left in the export package by an export that failed go out with these.
                List<LotterySpoolItem> package = db.getLotteryRemoteSpool(0, LotterySpoolItem.EXPORT_PACKAGE);
                if (package.Count > 0)
                {
                    string folder = Path.Combine(GlobalLibConst.USER_DATA_FILES, "Export");
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(Path.Combine(folder, "Lotteria_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".json"),
                        buildPackage(package).ToString(Formatting.Indented));
                    db.removeLotteryPackageForExport();
                    done = true;
                }
            }
            catch (Exception ex)
            {
                AppLog.LogMessageOnFile(ex);
            }
            finally
            {
                db.closeConn();
            }
            return done;
        }

        /// <summary>
        /// Brings the printer's records not yet taken into the spool and marks them taken on the printer.
        /// </summary>
        private void readRecords()
        {
            int rows = getPrinterRows();
            DBSqliteManager db = new DBSqliteManager();
            try
            {
                for (int offset = db.getNextIndexRowLotteryRemoteSpool(); offset < rows * ROW_LENGTH; offset += ROW_LENGTH)
                {
                    byte[] row = readRow(offset);
                    if (row == null)
                        break;
                    // Taken before (its receipt may have left the spool since)
                    if (row[0] != '0')
                        continue;
                    db.insertLotteryRemoteSpool(parseRow(Encoding.ASCII.GetString(row), offset));
                }

                // The receipts read, and those whose mark did not reach the printer the last time
                foreach (LotterySpoolItem item in db.getLotteryRemoteSpool(0, LotterySpoolItem.TMP_TO_WRITE))
                {
                    if (writeRowState(item.getRowFile(), "1"))
                        db.updateLotteryRemoteSpoolStatus(item.getId(), LotterySpoolItem.TMP_WROTE, -1);
                }
            }
            catch (Exception ex)
            {
                AppLog.LogMessageOnFile(ex);
            }
            finally
            {
                db.closeConn();
            }
        }

        private LotterySpoolItem parseRow(string row, int offset)
        {
            LotteryTicketType type = (LotteryTicketType)(row[6] - '0');
            LotterySpoolItem item = new LotterySpoolItem();
            item.setStatus(LotterySpoolItem.TMP_TO_WRITE);
            item.setRowFile(offset);
            item.setEnvironment(GlobalLibConst.ENVIRONMENT.ToString());
            item.setOperationType(type);
            item.setNumClosure(int.Parse(row.Substring(7, 4)).ToString());
            item.setNumTicket(int.Parse(row.Substring(11, 4)).ToString());
            item.setSerialDevice(row.Substring(37, 11).Trim());

            JObject doc = new JObject();
            doc["tipo"] = LotteryItemRow.castToTicketTypeString(type);
            doc["chiusura"] = item.getNumClosure();
            doc["numero"] = item.getNumTicket();
            doc["dataOra"] = row.Substring(15, 14);
            doc["codiceLotteria"] = row.Substring(29, 8).Trim();
            doc["importo"] = long.Parse(row.Substring(48, 10));
            if (type != LotteryTicketType.SALE)
            {
                item.setNumClosureRA(int.Parse(row.Substring(58, 4)).ToString());
                item.setNumTicketRA(int.Parse(row.Substring(62, 4)).ToString());
                item.setDateTimeRA(DateTime.ParseExact(row.Substring(66, 8), "ddMMyyyy", CultureInfo.InvariantCulture));
                doc["chiusuraRif"] = item.getNumClosureRA();
                doc["numeroRif"] = item.getNumTicketRA();
                doc["dataRif"] = row.Substring(66, 8);
            }
            item.setRawJSON(doc.ToString(Formatting.None));
            return item;
        }

        /// <summary>
        /// Gathers the receipts waiting into one package, when they are at least min.
        /// </summary>
        private void pack(int min)
        {
            DBSqliteManager db = new DBSqliteManager();
            try
            {
                List<LotterySpoolItem> waiting = db.getLotteryRemoteSpool(0, LotterySpoolItem.TMP_WROTE);
                if (waiting.Count > 0 && waiting.Count >= min)
                {
                    int parent = waiting[waiting.Count - 1].getId();
                    foreach (LotterySpoolItem item in waiting)
                    {
                        item.setStatus(LotterySpoolItem.TO_SEND);
                        item.setParentID(parent);
                        db.updateLotteryRemoteSpool(item);
                    }
                }
            }
            finally
            {
                db.closeConn();
            }
        }

        /// <summary>
        /// Sends each pending package; a package with no answer stays pending and marks res.
        /// </summary>
        private void send(AEResponse res)
        {
            DBSqliteManager db = new DBSqliteManager();
            List<LotterySpoolItem> pending = db.getLotteryRemoteSpool(0, LotterySpoolItem.TO_SEND);
            pending.AddRange(db.getLotteryRemoteSpool(0, LotterySpoolItem.PROCESSING));
            db.closeConn();

            Dictionary<int, List<LotterySpoolItem>> packages = new Dictionary<int, List<LotterySpoolItem>>();
            foreach (LotterySpoolItem item in pending)
            {
                if (!packages.ContainsKey(item.getParentID()))
                    packages[item.getParentID()] = new List<LotterySpoolItem>();
                packages[item.getParentID()].Add(item);
            }
            foreach (KeyValuePair<int, List<LotterySpoolItem>> package in packages)
                sendPackage(package.Key, package.Value, res);

            db = new DBSqliteManager();
            res.spoolCounter = db.getCountLotteryPending();
            db.removeSuccessData();
            db.closeConn();
        }

        private void sendPackage(int parent, List<LotterySpoolItem> items, AEResponse res)
        {
            int counter = items[0].getSendCounter() + 1;
            DBSqliteManager db = new DBSqliteManager();
            try
            {
                foreach (LotterySpoolItem item in items)
                    db.updateLotteryRemoteSpoolStatusRaw(item.getId(), LotterySpoolItem.PROCESSING, -1, null);
            }
            finally
            {
                db.closeConn();
            }

            string body;
            try
            {
                body = postRequest(LOTTERY_SERVER + "lotteria/scontrini", buildPackage(items).ToString(Formatting.None));
            }
            catch (Exception ex)
            {
                AppLog.LogMessageOnFile(ex);
                db = new DBSqliteManager();
                db.updateLotteryRemoteSpoolByParentID(parent, LotterySpoolItem.PROCESSING, "", "", ex.Message, "", counter);
                db.closeConn();
                res.errorPresent = true;
                res.errorDescription = ex.Message;
                return;
            }

            // {"idRicevuta": ..., "esito": "AC" when every receipt is accepted,
            //  "documenti": [{"id": spool id, "codice": ..., "descrizione": ...}]}
            JObject answer = JObject.Parse(body);
            Dictionary<int, string> states = new Dictionary<int, string>();
            db = new DBSqliteManager();
            try
            {
                db.updateLotteryRemoteSpoolByParentID(parent, LotterySpoolItem.SENT, (string)answer["idRicevuta"], "", "",
                    (string)answer["esito"], counter);
                foreach (JToken doc in answer["documenti"])
                {
                    string code = (string)doc["codice"];
                    db.updateLotteryRemoteSpoolError((int)doc["id"], new LotteryResponseSC(code, (string)doc["descrizione"]));
                    states[(int)doc["id"]] = (code == "AC" || code == "SC" ? "A" : "R") + code.PadRight(5).Substring(0, 5);
                }
                LotterySpoolItem head = db.getLotteryRemoteSpool(parent, -1)[0];
                head.setResponseXML(body);
                db.updateLotteryRemoteSpool(head);
            }
            finally
            {
                db.closeConn();
            }

            foreach (LotterySpoolItem item in items)
            {
                if (states.ContainsKey(item.getId()))
                    writeRowState(item.getRowFile(), states[item.getId()]);
            }
        }

        /// <summary>
        /// {"dispositivo": serial number, "documenti": [each receipt's RawJSON with its spool "id"]}
        /// </summary>
        private JObject buildPackage(List<LotterySpoolItem> items)
        {
            JArray docs = new JArray();
            foreach (LotterySpoolItem item in items)
            {
                JObject doc = JObject.Parse(item.getRawJSON());
                doc["id"] = item.getId();
                docs.Add(doc);
            }
            JObject package = new JObject();
            package["dispositivo"] = items[0].getSerialDevice();
            package["documenti"] = docs;
            return package;
        }

        private string postRequest(string url, string postData)
        {
            HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(url);
            byte[] byteData = Encoding.UTF8.GetBytes(postData);
            httpWReq.Method = "POST";
            httpWReq.ContentType = "application/json";
            httpWReq.ContentLength = byteData.Length;
            using (Stream stream = httpWReq.GetRequestStream())
            {
                stream.Write(byteData, 0, byteData.Length);
            }
            using (HttpWebResponse response = (HttpWebResponse)httpWReq.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        #endregion

        #region The printer's lottery file

        /// <summary>
        /// Number of records the printer has written, 0 when it has none.
        /// </summary>
        private int getPrinterRows()
        {
            string seek = fs.FSysSeekFile(INDEX_FILE, 0, true, false);
            if (seek == null || seek.Contains("ERR"))
            {
                printer.sendCommandAndResponse(CommandList.CMD_FILE_CLOSE);
                return 0;
            }
            byte[] index = fs.FSysGetIndexScn(INDEX_FILE);
            if (index.Length < 4)
                return 0;
            return (index[0] << 24) | (index[1] << 16) | (index[2] << 8) | index[3];
        }

        /// <summary>
        /// The record at offset, read in blocks of 60 bytes (the printer answers in hex); null if incomplete.
        /// </summary>
        private byte[] readRow(int offset)
        {
            List<byte> row = new List<byte>();
            string seek = fs.FSysSeekFile(LOTTERY_FILE, offset, true, false);
            if (seek != null && !seek.Contains("ERR"))
            {
                while (row.Count < ROW_LENGTH)
                {
                    APIReadResponse res = printer.sendCommandAndResponse(String.Format("{0}{1:000}", CommandList.CMD_FILE_READ,
                        Math.Min(60, ROW_LENGTH - row.Count)));
                    if (res.errorCode != 0 || res.printerResponse.Length <= 3 || res.printerResponse.Contains("ERR"))
                        break;
                    row.AddRange(GeneralFunctions.hexToBytes(res.printerResponse.Substring(3)));
                }
            }
            printer.sendCommandAndResponse(CommandList.CMD_FILE_CLOSE);
            return row.Count == ROW_LENGTH ? row.ToArray() : null;
        }

        /// <summary>
        /// Overwrites the start of the record at offset: its state, then the service's code if given.
        /// </summary>
        private bool writeRowState(int offset, string state)
        {
            string seek = fs.FSysSeekFile(LOTTERY_FILE, offset, false, false);
            if (seek == null || seek.Contains("ERR"))
            {
                printer.sendCommandAndResponse(CommandList.CMD_FILE_CLOSE);
                return false;
            }
            return fs.FSysWriteFileRawByteHex(LOTTERY_FILE, Encoding.ASCII.GetBytes(state), offset, false, false);
        }

        #endregion

        #region Test receipts

        /// <summary>
        /// A sale receipt with the lottery code set on the printer.
        /// </summary>
        public LotteryResponse testScontrino()
        {
            return testReceipt(CMD_LOTTERY_TEST_SALE);
        }

        /// <summary>
        /// A refund of the document doc of closure z, issued on gg/mm/aa (fields already zero-padded).
        /// </summary>
        public void testRefound(string z, string doc, string gg, string mm, string aa)
        {
            testReceipt(CMD_LOTTERY_TEST_REFUND + z + doc + gg + mm + aa);
        }

        /// <summary>
        /// A void of the document doc of closure z, issued on gg/mm/aa.
        /// </summary>
        public void testNull(string z, string doc, string gg, string mm, string aa)
        {
            testReceipt(CMD_LOTTERY_TEST_VOID + z + doc + gg + mm + aa);
        }

        /// <summary>
        /// A block of MIN_PACKTO_PROCESS sale receipts: enough for doLottery to make a package.
        /// </summary>
        public void testWblock()
        {
            for (int i = 0; i < MIN_PACKTO_PROCESS; i++)
                testScontrino();
        }

        /// <summary>
        /// Removes the printer's lottery files and, as their records go with them, the spool.
        /// </summary>
        public void clearFS()
        {
            fs.FSysDeleteFile(LOTTERY_FILE);
            fs.FSysDeleteFile(INDEX_FILE);
            DBSqliteManager db = new DBSqliteManager();
            db.removeLotteryRemoteSpoolAll();
            db.closeConn();
        }

        private AEResponse testReceipt(string command)
        {
            AEResponse res = new AEResponse();
            APIReadResponse read = printer.sendCommandAndResponse(command);
            if (read.errorCode != 0)
            {
                res.errorPresent = true;
                res.errorCode = read.errorCode.ToString();
                res.errorDescription = read.errorDesc;
            }
            else if (read.printerResponse.StartsWith("ERR"))
            {
                res.printerError = true;
                res.printerErrorMessage = read.printerResponse;
                res.printerErrorCommand = command.Substring(0, 4);
            }
            return res;
        }

        #endregion
    }
}
