using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using UtilityRTLib.Enum;
using UtilityRTLib.Eventi;
using UtilityRTLib.ResponseApi;
using UtilityRTLib.Utils;

namespace UtilityRTLib
{
    /// <summary>
    /// The exchanges with the tax agency's services, which the library makes for the printer: the
    /// printer makes the key pair and signs; the agency registers the device (census), issues its
    /// certificate (activation) and takes the daily totals and the events. The certificate is kept
    /// in the printer's fiscal memory free area, with a copy in the data folder. Each closure is
    /// filed in the printer's SSL_DIR_SENT_CORR_* folders: NORESP while it waits, then OK or FAIL
    /// with the agency's outcome (E + the same number).
    /// </summary>
    public partial class PrinterApi
    {
        /// <summary>
        /// Base URLs of the agency's services, production and sandbox (settings RT_AGENCY_URL,
        /// RT_AGENCY_SANDBOX_URL).
        /// </summary>
        public static string AGENCY_URL_PROD = GlobalLibConst.Setting("RT_AGENCY_URL", "https://corrispettivi.agenziaentrate.gov.it/");
        public static string AGENCY_URL_SANDBOX = GlobalLibConst.Setting("RT_AGENCY_SANDBOX_URL", "https://corrispettivi-test.agenziaentrate.gov.it/");

        // Printer commands: new key pair; certification request of the key (hex); "8003" + SHA-256
        // hash (hex) gives its signature (hex); daily closure, which writes the Z file and answers
        // its number.
        private const string CMD_KEY_GENERATION = "8001";
        private const string CMD_CERT_REQUEST = "8002";
        private const string CMD_SIGN_HASH = "8003";
        private const string CMD_Z_CLOSURE = "8004";

        /// <summary>
        /// Offset of the device certificate in the fiscal memory free area.
        /// </summary>
        private const int FM_OFFSET_CERT = 0;

        private static string agencyCertFile()
        {
            return Path.Combine(GlobalLibConst.USER_DATA_FILES, "cert", "device.crt");
        }

        /// <summary>
        /// A new key pair on the printer; the certificate of the old key is dropped.
        /// </summary>
        public AEResponse performKeyGeneration()
        {
            AEResponse response = new AEResponse();
            if (agencyPrinterCommand(CMD_KEY_GENERATION, response) == null)
                return response;
            if (!new FSysPrinterUtils(this).FMWriteBuffer(new byte[0], FM_OFFSET_CERT))
            {
                agencyPrinterError(response, Errors.PrinterErrorFMWrite);
            }
            if (File.Exists(agencyCertFile()))
                File.Delete(agencyCertFile());
            return response;
        }

        /// <summary>
        /// Copies the certificate kept on the printer to the data folder.
        /// </summary>
        public AEResponse performRestoreCert()
        {
            AEResponse response = new AEResponse();
            byte[] cert = new FSysPrinterUtils(this).FMReadBuffer(FM_OFFSET_CERT);
            if (cert == null)
            {
                agencyPrinterError(response, Errors.error_read_cert);
                return response;
            }
            try
            {
                X509CertificateLoader.LoadCertificate(cert);
            }
            catch (Exception)
            {
                agencyError(response, "", Errors.error_cert);
                return response;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(agencyCertFile()));
            File.WriteAllBytes(agencyCertFile(), cert);
            return response;
        }

        /// <summary>
        /// Registers the device with the agency: the technician, the laboratory and the printer's
        /// certification request. A device already registered with this key answers 409.
        /// </summary>
        public AEResponse performRealCensimento(string cfTecnico, string pIvaLab)
        {
            AEResponse response = new AEResponse();
            if (!agencyCheckTecnico(cfTecnico, pIvaLab, response))
                return response;
            string request = agencyPrinterCommand(CMD_CERT_REQUEST, response);
            if (request != null)
                agencyPost(AGENCY_URL_PROD, "censimento", agencyCensimentoXml(cfTecnico, pIvaLab, request), response);
            return response;
        }

        /// <summary>
        /// Connection test: a census with the values given and no request; any answer of the
        /// agency means the connection works.
        /// </summary>
        public AEResponse performFakeCensimento(string cfTecnico, string pIvaLab)
        {
            AEResponse response = new AEResponse();
            if (agencyPost(AGENCY_URL_PROD, "censimento", agencyCensimentoXml(cfTecnico, pIvaLab, ""), response) != null)
                response.resetErrors();
            return response;
        }

        /// <summary>
        /// Activates the registered device for the retailer; the agency's certificate goes to the
        /// printer's memory and the data folder. dataMessaInServizio is dd/MM/yyyy or "" (none).
        /// </summary>
        public AEResponse PerformAttivazione(string cfTecnico, string pIvaLab, string cfEsercente, string dataMessaInServizio, bool forza)
        {
            AEResponse response = new AEResponse();
            if (!agencyCheckTecnico(cfTecnico, pIvaLab, response))
                return response;
            DateTime data = DateTime.MinValue;
            if (!GeneralFunctions.controllaCF(cfEsercente) && !GeneralFunctions.ControllaPIVA(cfEsercente))
            {
                agencyError(response, "", Errors.error_cf_invalid);
                return response;
            }
            if (dataMessaInServizio != "" && !DateTime.TryParseExact(dataMessaInServizio, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out data))
            {
                agencyError(response, "", Errors.error_input_parameter);
                return response;
            }
            string request = agencyPrinterCommand(CMD_CERT_REQUEST, response);
            if (request == null)
                return response;
            string answer = agencyPost(AGENCY_URL_PROD, "attivazione", "<Attivazione><CFTecnico>" + cfTecnico + "</CFTecnico><PIVALaboratorio>" + pIvaLab
                + "</PIVALaboratorio><CFEsercente>" + cfEsercente + "</CFEsercente><DataMessaInServizio>" + (dataMessaInServizio == "" ? "" : data.ToString("yyyy-MM-dd"))
                + "</DataMessaInServizio><Forza>" + (forza ? "1" : "0") + "</Forza><CSR>" + request + "</CSR></Attivazione>", response);
            if (answer == null || response.containsErrors())
                return response;
            byte[] cert = Convert.FromHexString(agencyEsito(answer, "Certificato"));
            if (!new FSysPrinterUtils(this).FMWriteBuffer(cert, FM_OFFSET_CERT))
            {
                agencyPrinterError(response, Errors.PrinterErrorFMWrite);
                return response;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(agencyCertFile()));
            File.WriteAllBytes(agencyCertFile(), cert);
            return response;
        }

        /// <summary>
        /// The daily closure: the printer closes the day and writes the Z file, whose totals go to
        /// the agency signed by the printer, together with the closures still waiting. With
        /// interventoTecnico the technician's activity is reported in place of the Z file's own.
        /// s is unused (the callers pass "").
        /// </summary>
        public AEResponse performCorrispettivi(AETechActivity techActivity, EnvironmentEnum environment, string s, bool interventoTecnico)
        {
            AEResponse response = new AEResponse();
            FSysPrinterUtils fs = new FSysPrinterUtils(this);
            string zNumber = agencyPrinterCommand(CMD_Z_CLOSURE, response);
            if (zNumber == null)
                return response;
            List<string> parts = fs.FSysReadFileZAsXML();
            if (parts.Count < 7)
            {
                agencyPrinterError(response, Errors.FileCertError);
                return response;
            }
            if (interventoTecnico && techActivity != null)
                parts[6] = string.Format("<InterventoTecnico><CFTecnico>{0}</CFTecnico><IdIVALaboratorio><IdPaese>IT</IdPaese><IdCodice>{1}</IdCodice></IdIVALaboratorio>"
                    + "<DataOra>{2}</DataOra><Codice>{3}</Codice><Note>{4}</Note><NumeroSw>{5}</NumeroSw><DataRelease>{6}</DataRelease></InterventoTecnico>",
                    techActivity.getCFTecnico(), techActivity.getPIVALaboratorio(), parts[4].Replace("<DataOraRilevazione>", "").Replace("</DataOraRilevazione>", ""),
                    techActivity.getCode(), techActivity.getDescription(), techActivity.getSwVers(), techActivity.getdRelease());
            string doc = agencySigned("<DatiCorrispettivi>" + parts[2] + parts[4] + parts[0] + parts[1] + parts[3] + parts[5] + parts[6] + "</DatiCorrispettivi>",
                "</DatiCorrispettivi>", response);
            if (doc == null)
                return response;
            fs.FSysInitDirs();
            string file = GlobalLibConst.SSL_DIR_SENT_CORR_NORESP + "\\Z" + zNumber + ".xml";
            if (!fs.FSysWriteFile(file, doc))
            {
                agencyPrinterError(response, "Errore scrittura file " + file);
                return response;
            }
            return agencySendSpool(environment, response);
        }

        /// <summary>
        /// End of a technical intervention: a closure reporting the technician's activity.
        /// </summary>
        public AEResponse PerformCorrispettivi(AETechActivity techActivity)
        {
            return performCorrispettivi(techActivity, EnvironmentEnum.ENVIRONMENT_DAEMON_RT, "", true);
        }

        /// <summary>
        /// Forced send of the closures still waiting, to the environment given (the sandbox for
        /// SERVER_SANDBOX); the other arguments are performCorrispettivi's, unused here.
        /// </summary>
        public AEResponse performForceZSend(AETechActivity techActivity, EnvironmentEnum environment, string s, bool interventoTecnico)
        {
            return agencySendSpool(environment, new AEResponse());
        }

        /// <summary>
        /// Moves the closures the agency refused to the export folder; data holds their names.
        /// </summary>
        public AEResponse performExportZFailAsync()
        {
            AEResponse response = new AEResponse();
            FSysPrinterUtils fs = new FSysPrinterUtils(this);
            fs.FSysInitDirs();
            List<string> exported = new List<string>();
            foreach (string name in fs.FSysGetFileList(GlobalLibConst.SSL_DIR_SENT_CORR_FAIL))
            {
                if (!name.EndsWith(".xml"))
                    continue;
                string source = GlobalLibConst.SSL_DIR_SENT_CORR_FAIL + "\\" + name;
                if (fs.FSysCopyFile(source, GlobalLibConst.SSL_DIR_SENT_CORR_EXPORT + "\\" + name) != 0 || !fs.FSysDeleteFile(source))
                {
                    agencyPrinterError(response, "Errore scrittura file " + name);
                    break;
                }
                exported.Add(name);
            }
            response.data = exported.ToArray();
            return response;
        }

        /// <summary>
        /// Notifies an event of the device (AEEvent code) with its reason code and description,
        /// signed by the printer; sandbox picks the sandbox services, dataOra the event's time
        /// (null: now).
        /// </summary>
        public AEResponse performNotificaEventoSync(bool sandbox, string eventCode, string codice, string descrizione, string dataOra)
        {
            AEResponse response = new AEResponse();
            AEEvent aeEvent = AEEvent.getEvent(eventCode);
            if (aeEvent == null || !aeEvent.isReasonCode(codice))
            {
                agencyError(response, "", Errors.error_input_parameter);
                return response;
            }
            string doc = "<Evento><Tipo>" + eventCode + "</Tipo><Codice>" + codice + "</Codice><Descrizione>" + descrizione + "</Descrizione><DataOra>"
                + (dataOra ?? DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")) + "</DataOra></Evento>";
            byte[] cert = agencyReadCert(response);
            doc = cert == null ? null : agencySigned(doc, "</Evento>", response);
            if (doc != null)
                agencyPost(sandbox ? AGENCY_URL_SANDBOX : AGENCY_URL_PROD, "eventi", agencyWithCert(doc, cert), response);
            return response;
        }

        /// <summary>
        /// Sends the closures waiting in SSL_DIR_SENT_CORR_NORESP in order and files each with the
        /// outcome in CORR_OK or CORR_FAIL; with no answer they keep waiting. spoolCounter tells how
        /// many wait.
        /// </summary>
        private AEResponse agencySendSpool(EnvironmentEnum environment, AEResponse response)
        {
            FSysPrinterUtils fs = new FSysPrinterUtils(this);
            byte[] cert = agencyReadCert(response);
            foreach (string name in fs.FSysGetFileList(GlobalLibConst.SSL_DIR_SENT_CORR_NORESP))
            {
                if (cert == null || !name.StartsWith("Z"))
                    continue;
                string source = GlobalLibConst.SSL_DIR_SENT_CORR_NORESP + "\\" + name;
                string body = agencyWithCert(fs.FSysReadFile(source), cert);
                AEResponse sent = new AEResponse();
                string answer = agencyPost(environment == EnvironmentEnum.SERVER_SANDBOX ? AGENCY_URL_SANDBOX : AGENCY_URL_PROD, "corrispettivi", body, sent);
                response.httpRespCode = sent.httpRespCode;
                response.xmlResponse = sent.xmlResponse;
                response.xmlResponsePresent = sent.xmlResponsePresent;
                if (sent.containsErrors())
                    agencyError(response, sent.errorCode, sent.errorDescription);
                if (answer == null)
                    break;
                string folder = sent.containsErrors() ? GlobalLibConst.SSL_DIR_SENT_CORR_FAIL : GlobalLibConst.SSL_DIR_SENT_CORR_OK;
                fs.FSysWriteFile(folder + "\\" + name, body);
                fs.FSysWriteFile(folder + "\\E" + name.Substring(1), answer);
                fs.FSysDeleteFile(source);
            }
            response.spoolCounter = fs.FSysGetFileList(GlobalLibConst.SSL_DIR_SENT_CORR_NORESP).FindAll(n => n.StartsWith("Z")).Count;
            return response;
        }

        /// <summary>
        /// The document with the printer's signature of its SHA-256 hash inserted before its
        /// closing tag; null on error.
        /// </summary>
        private string agencySigned(string doc, string closingTag, AEResponse response)
        {
            string signature = agencyPrinterCommand(CMD_SIGN_HASH + Convert.ToHexString(GeneralFunctions.signHash256(Encoding.UTF8.GetBytes(doc))), response);
            if (signature == null)
                return null;
            return doc.Replace(closingTag, "<Signature><SignatureValue>" + signature + "</SignatureValue></Signature>" + closingTag);
        }

        /// <summary>
        /// A signed document with the device certificate beside the signature, as it is sent.
        /// </summary>
        private static string agencyWithCert(string signedDoc, byte[] cert)
        {
            return signedDoc.Replace("</SignatureValue>", "</SignatureValue><X509Certificate>" + Convert.ToHexString(cert) + "</X509Certificate>");
        }

        private byte[] agencyReadCert(AEResponse response)
        {
            if (File.Exists(agencyCertFile()))
                return File.ReadAllBytes(agencyCertFile());
            agencyError(response, "", Errors.error_read_cert);
            return null;
        }

        private static string agencyCensimentoXml(string cfTecnico, string pIvaLab, string request)
        {
            return "<Censimento><CFTecnico>" + cfTecnico + "</CFTecnico><PIVALaboratorio>" + pIvaLab + "</PIVALaboratorio><CSR>" + request + "</CSR></Censimento>";
        }

        private static bool agencyCheckTecnico(string cfTecnico, string pIvaLab, AEResponse response)
        {
            if (!GeneralFunctions.controllaCF(cfTecnico))
                agencyError(response, "", Errors.error_cf_invalid);
            else if (!GeneralFunctions.ControllaPIVA(pIvaLab))
                agencyError(response, "", Errors.error_piva_invalid);
            else
                return true;
            return false;
        }

        /// <summary>
        /// Sends a command to the printer; its payload, or null with the printer's error (ERRnn) or
        /// the link's in the response.
        /// </summary>
        private string agencyPrinterCommand(string command, AEResponse response)
        {
            APIReadResponse read = sendCommandAndResponse(command);
            if (read.errorCode == 0 && !read.printerResponse.StartsWith("ERR"))
                return read.printerResponse;
            int code;
            agencyPrinterError(response, read.errorCode != 0 ? read.errorDesc : read.printerResponse);
            response.printerErrorCommand = command.Substring(0, 4);
            response.errorCode = read.errorCode != 0 ? read.errorCode.ToString() : read.printerResponse.Substring(3);
            if (read.errorCode == 0)
                response.errorDescription = Errors.getErrorDesc(int.TryParse(response.errorCode, out code) ? code : -1);
            return null;
        }

        /// <summary>
        /// An error on the printer's side: the message where the pages read it.
        /// </summary>
        private static void agencyPrinterError(AEResponse response, string message)
        {
            response.printerError = true;
            response.printerErrorMessage = message;
            response.errorDescription = message;
        }

        /// <summary>
        /// An error of the exchange with the agency: code and description, the description also
        /// where the pages show the printer's message.
        /// </summary>
        private static void agencyError(AEResponse response, string code, string description)
        {
            response.errorPresent = true;
            response.errorCode = code;
            response.errorDescription = description;
            response.printerErrorMessage = description;
        }

        /// <summary>
        /// POSTs an XML document to a service of the agency; its answer (null when none came). An
        /// answer other than 2xx marks the response with the agency's code and description.
        /// </summary>
        private static string agencyPost(string baseUrl, string service, string body, AEResponse response)
        {
            string answer;
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(baseUrl + service);
                httpWReq.Method = "POST";
                httpWReq.ContentType = "application/xml; charset=utf-8";
                httpWReq.ContentLength = data.Length;
                using (Stream stream = httpWReq.GetRequestStream())
                    stream.Write(data, 0, data.Length);
                HttpWebResponse httpResp;
                try
                {
                    httpResp = (HttpWebResponse)httpWReq.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    httpResp = (HttpWebResponse)ex.Response;
                }
                using (httpResp)
                using (StreamReader reader = new StreamReader(httpResp.GetResponseStream(), Encoding.UTF8))
                {
                    response.httpRespCode = (int)httpResp.StatusCode;
                    answer = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                agencyError(response, "", ex.Message);
                return null;
            }
            response.xmlResponse = answer;
            response.xmlResponsePresent = true;
            if (response.httpRespCode / 100 != 2)
                agencyError(response, agencyEsito(answer, "Codice"), agencyEsito(answer, "Descrizione") == "" ? answer : agencyEsito(answer, "Descrizione"));
            return answer;
        }

        /// <summary>
        /// The text of an element of the agency's answer, "" when missing.
        /// </summary>
        private static string agencyEsito(string answer, string element)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(answer);
                XmlNodeList nodes = doc.GetElementsByTagName(element);
                return nodes.Count > 0 ? nodes[0].InnerText : "";
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
