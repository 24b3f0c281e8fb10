using System;
using System.Collections.Generic;
using System.Linq;
using UtilityRTLib.Enum;
using UtilityRTLib.ResponseApi;
using UtilityRTLib.Utils;

namespace UtilityRTLib
{
    /// <summary>
    /// The operations the printer carries out by itself (versions and state, service life, journal
    /// and files, reports and VAT, firmware). Each sends its command and fills AEResponse: the reply
    /// in xmlResponse (xmlResponsePresent when not empty); a printer error "ERRnn" sets printerError,
    /// printerErrorMessage (the reply), printerErrorCommand (its code), errorCode (nn) and
    /// errorDescription; a link error sets errorPresent, errorCode and errorDescription.
    /// </summary>
    public partial class PrinterApi
    {
        private const string CMD_FW_VERSION_EXTENDED = "1101";
        private const string CMD_FISCAL_ID = "1102";
        private const string CMD_FISCALIZZAZIONE = "2001";
        private const string CMD_IN_SERVIZIO = "2002";
        private const string CMD_REGRESSO = "2003";
        private const string CMD_START_INTERVENTO_TECNICO = "2004";
        private const string CMD_NEW_EJ = "2010";
        private const string CMD_EXPORT_XML_MF = "2020";
        // + from ddMMyy + to ddMMyy
        private const string CMD_EXPORT_XML_EJ = "2021";
        // + report type (1 digit) + from ddMMyy + to ddMMyy (both may be empty)
        private const string CMD_PRINT_REPORT = "2030";
        private const string CMD_GET_VAT_VENTILATION = "2040";
        // switches VAT ventilation on or off, the printer goes from its current state
        private const string CMD_SWITCH_VAT_VENTILATION = "2041";
        // + 1 on / 0 off
        private const string CMD_FW_LICENCE = "5010";
        // + length D10 / + length D3 + bytes as hex / + checksum D10 / bare
        private const string CMD_FW_OPEN = "5011";
        private const string CMD_FW_SEND = "5012";
        private const string CMD_FW_CLOSE = "5013";
        private const string CMD_FW_LOAD = "5014";

        // The status string (CMD_LOGIC_STATUS_RT + "1"), one character each: [0] machine state 0-7,
        // [1] fiscal day open, [2] VAT ventilation, [3] firmware licence, [4-7] last Z number,
        // [8-11] electronic journal number, [32] technical intervention running; the other
        // positions up to [52] are spare ('0'), more than 52 characters mark the lottery firmware.
        private const int RT_STATUS_DAY_OPEN = 1;

        // .LZS header (GlobalLibConst.LZS_HEADER_LENGTH): version v1 v2 v3 at bytes 36-38, then
        // the SHA-256 of bytes 0-39 followed by the body, at bytes 40-71.
        private const int LZS_VERSION_OFFSET = 36;
        private const int LZS_SIGNATURE_OFFSET = 40;
        private const int LZS_SIGNATURE_LENGTH = 32;

        /// <summary>
        /// Sends command, marks ae with a link or printer error; returns the reply, null on error.
        /// </summary>
        private string sendPrinterCommand(string command, AEResponse ae)
        {
            APIReadResponse read = sendCommandAndResponse(command);
            if (read.errorCode != 0)
            {
                ae.errorPresent = true;
                ae.errorCode = read.errorCode.ToString();
                ae.errorDescription = read.errorDesc;
                ae.printerErrorMessage = read.errorDesc;
                return null;
            }
            if (read.printerResponse.StartsWith("ERR"))
            {
                int code;
                ae.printerError = true;
                ae.printerErrorMessage = read.printerResponse;
                ae.printerErrorCommand = command.Substring(0, 4);
                ae.errorCode = read.printerResponse.Substring(3);
                ae.errorDescription = Errors.getErrorDesc(Int32.TryParse(ae.errorCode, out code) ? code : -1);
                return null;
            }
            return read.printerResponse;
        }

        private AEResponse performPrinterCommand(string command)
        {
            AEResponse ae = new AEResponse();
            string reply = sendPrinterCommand(command, ae);
            if (reply != null)
            {
                ae.xmlResponse = reply;
                ae.xmlResponsePresent = reply.Length > 0;
            }
            return ae;
        }

        public AEResponse PerformGetFWVersion()
        {
            return performPrinterCommand(CommandList.CMD_FIRMWARE_VERSION);
        }

        /// <summary>
        /// Fixed layout: the serial number, then the non-fiscal software version and its release
        /// "dd/MM/yy HH:mm" each after one space, the declaration number at [73] (4 characters) and
        /// its date at [79] (dd/MM/yyyy).
        /// </summary>
        public AEResponse PerformGetFWVersionExtended()
        {
            return performPrinterCommand(CMD_FW_VERSION_EXTENDED);
        }

        /// <summary>
        /// The status string in xmlResponse; with print the printer also prints it on a
        /// non-fiscal document.
        /// </summary>
        public AEResponse performGetRTStatus(bool print)
        {
            AEResponse ae = performPrinterCommand(CommandList.CMD_LOGIC_STATUS_RT + "1");
            if (print && !ae.containsErrors())
            {
                string status = ae.xmlResponse;
                string title = "STATO STAMPANTE RT";
                string[] lines = {
                    GeneralFunctions.fillLineCoupon("STATO RT", GeneralFunctions.getMachineState(status[0] - '0')),
                    GeneralFunctions.fillLineCoupon("ULTIMA CHIUSURA", status.Substring(4, 4)),
                    GeneralFunctions.fillLineCoupon("NUMERO DGFE", status.Substring(8, 4)),
                    GeneralFunctions.fillLineCoupon("GIORNATA APERTA", GeneralFunctions.StringFromBit(status.Substring(RT_STATUS_DAY_OPEN, 1))),
                    GeneralFunctions.fillLineCoupon("VENTILAZIONE IVA", GeneralFunctions.StringFromBit(status.Substring(2, 1))),
                    GeneralFunctions.fillLineCoupon("LICENZA FIRMWARE", GeneralFunctions.StringFromBit(status.Substring(3, 1))),
                    GeneralFunctions.fillLineCoupon("INTERVENTO TECNICO", GeneralFunctions.StringFromBit(status.Substring(32, 1)))
                };
                // title row ("4"), blank row, then the lines ("1"), as the closing ticket prints
                List<string> rows = new List<string> { "4" + string.Format("{0:D2}", title.Length) + title, "100" };
                foreach (string line in lines)
                    rows.Add("1" + string.Format("{0:D2}", line.Length) + line);
                if (sendPrinterCommand(CommandList.CMD_OPEN_NF_COUPON, ae) != null)
                {
                    for (int i = 0; i < rows.Count && !ae.containsErrors(); i++)
                        sendPrinterCommand(CommandList.CMD_PRINT_NF_ROW + rows[i], ae);
                    sendPrinterCommand(CommandList.CMD_CLOSE_NF_DOC, ae);
                }
            }
            return ae;
        }

        /// <summary>
        /// The device's fiscal id (serial number) in xmlResponse.
        /// </summary>
        public AEResponse PerformGetFiscalID()
        {
            return performPrinterCommand(CMD_FISCAL_ID);
        }

        /// <summary>
        /// True when the fiscal day is open, so a closure is needed first.
        /// </summary>
        public bool checkDayOpen()
        {
            string status = performGetRTStatus(false).xmlResponse;
            return status.Length > RT_STATUS_DAY_OPEN && status[RT_STATUS_DAY_OPEN] == '1';
        }

        public AEResponse PerformPrinterFiscalization()
        {
            return performPrinterCommand(CMD_FISCALIZZAZIONE);
        }

        public AEResponse PerformInServizio()
        {
            return performPrinterCommand(CMD_IN_SERVIZIO);
        }

        public AEResponse PerformRegresso()
        {
            return performPrinterCommand(CMD_REGRESSO);
        }

        public AEResponse PerformStartInterventoTecnico()
        {
            return performPrinterCommand(CMD_START_INTERVENTO_TECNICO);
        }

        /// <summary>
        /// Starts the new electronic journal just inserted.
        /// </summary>
        public AEResponse PerformNewEJ()
        {
            return performPrinterCommand(CMD_NEW_EJ);
        }

        /// <summary>
        /// Creates again the folders where the sent certificates and daily totals are filed.
        /// </summary>
        public AEResponse PerformInitEJDir()
        {
            AEResponse ae = new AEResponse();
            if (!new FSysPrinterUtils(this).FSysInitDirs())
            {
                ae.printerError = true;
                ae.printerErrorMessage = ae.errorDescription = "Errore creazione cartelle";
                ae.printerErrorCommand = CommandList.CMD_CREATE_DIR;
            }
            return ae;
        }

        /// <summary>
        /// The names in path (with "." and "..") in data, as object[]; an unreadable folder gives
        /// no names and errorPresent.
        /// </summary>
        public AEResponse PerformGetFileList(string path)
        {
            AEResponse ae = new AEResponse();
            List<string> names = new FSysPrinterUtils(this).FSysGetFileList(path);
            ae.data = names.ToArray<object>();
            if (names.Count == 0)
            {
                ae.errorPresent = true;
                ae.errorDescription = Errors.FileCertError;
                ae.printerErrorMessage = Errors.FileCertError;
            }
            return ae;
        }

        /// <summary>
        /// The content of a printer file in xmlResponse.
        /// </summary>
        public AEResponse performReadFile(string fileName)
        {
            AEResponse ae = new AEResponse();
            ae.xmlResponse = new FSysPrinterUtils(this).FSysReadFile(fileName);
            ae.xmlResponsePresent = ae.xmlResponse.Length > 0;
            if (!ae.xmlResponsePresent)
            {
                ae.errorPresent = true;
                ae.errorDescription = Errors.FileCertError;
                ae.printerErrorMessage = Errors.FileCertError;
            }
            return ae;
        }

        /// <summary>
        /// The summary (fiscal) memory as XML in xmlResponse.
        /// </summary>
        public AEResponse PerformKeExportXML_MF()
        {
            return performPrinterCommand(CMD_EXPORT_XML_MF);
        }

        /// <summary>
        /// The detail memory (electronic journal) from fromDate to toDate (ddMMyy) as XML in
        /// xmlResponse.
        /// </summary>
        public AEResponse PerformKeExportXML_EJ(string fromDate, string toDate)
        {
            return performPrinterCommand(CMD_EXPORT_XML_EJ + fromDate + toDate);
        }

        /// <summary>
        /// Prints a report; the dates (ddMMyy) may be empty except for RT_REPORT_ID_OPER_BYDATE.
        /// </summary>
        public AEResponse PerformPrintReport(PrinterReportType type, string fromDate, string toDate)
        {
            return performPrinterCommand(string.Format("{0}{1}{2}{3}", CMD_PRINT_REPORT, (int)type, fromDate, toDate));
        }

        /// <summary>
        /// xmlResponse "1" when VAT ventilation is on, "0" when off.
        /// </summary>
        public AEResponse performGetVatSettings()
        {
            return performPrinterCommand(CMD_GET_VAT_VENTILATION);
        }

        /// <summary>
        /// Switches VAT ventilation: off when on, on when off.
        /// </summary>
        public AEResponse performSetVatSettings()
        {
            return performPrinterCommand(CMD_SWITCH_VAT_VENTILATION);
        }

        /// <summary>
        /// Switches the firmware licence on (1) or off (0); 0 when done, else the error code.
        /// </summary>
        public int PerformFwLicenceSet(int enable)
        {
            int code;
            AEResponse ae = performPrinterCommand(CMD_FW_LICENCE + enable);
            return !ae.containsErrors() ? 0 : Int32.TryParse(ae.errorCode, out code) ? code : -1;
        }

        /// <summary>
        /// The version in a .LZS file's header as v1*10000+v2*100+v3; 0 for a file shorter than
        /// the header.
        /// </summary>
        public long verifyUpgFileVersion(byte[] file)
        {
            if (file == null || file.Length < GlobalLibConst.LZS_HEADER_LENGTH)
                return 0;
            return file[LZS_VERSION_OFFSET] * 10000 + file[LZS_VERSION_OFFSET + 1] * 100 + file[LZS_VERSION_OFFSET + 2];
        }

        /// <summary>
        /// True when the signature in a .LZS file's header is the SHA-256 of the header before it
        /// and of the body.
        /// </summary>
        public bool verifyUpgFileSignature(byte[] file)
        {
            if (file == null || file.Length < GlobalLibConst.LZS_HEADER_LENGTH)
                return false;
            byte[] signed = file.Take(LZS_SIGNATURE_OFFSET).Concat(file.Skip(GlobalLibConst.LZS_HEADER_LENGTH)).ToArray();
            byte[] signature = file.Skip(LZS_SIGNATURE_OFFSET).Take(LZS_SIGNATURE_LENGTH).ToArray();
            return GeneralFunctions.compareByteArray(GeneralFunctions.signHash256(signed), signature);
        }

        /// <summary>
        /// Opens the firmware upload of length bytes (the file without its header).
        /// </summary>
        public AEResponse PerformFwLocalUpdateOpenFile(int length)
        {
            return performPrinterCommand(string.Format("{0}{1:D10}", CMD_FW_OPEN, length));
        }

        /// <summary>
        /// Sends the first length bytes of block.
        /// </summary>
        public AEResponse PerformFwLocalUpdateSendFile(byte[] block, int length)
        {
            return performPrinterCommand(string.Format("{0}{1:D3}{2}", CMD_FW_SEND, length, Convert.ToHexString(block, 0, length)));
        }

        /// <summary>
        /// Closes the upload; the printer checks checksum, the byte sum of what was sent cut to
        /// 32 bits.
        /// </summary>
        public AEResponse PerformFwLocalUpdateCloseFile(long checksum)
        {
            return performPrinterCommand(string.Format("{0}{1:D10}", CMD_FW_CLOSE, checksum));
        }

        /// <summary>
        /// Installs the uploaded firmware; the printer restarts.
        /// </summary>
        public AEResponse PerformFwLocalUpdateLoadFirmware()
        {
            return performPrinterCommand(CMD_FW_LOAD);
        }
    }
}
