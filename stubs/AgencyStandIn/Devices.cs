// Tax agency replacement: census, activation, daily totals and events of a device (see Agency.cs).
// Documents are XML; every answer is <Esito><Codice>n</Codice><Descrizione>...</Descrizione>...</Esito>,
// code 0 with HTTP 200 when accepted. A device registers with its certification request (PKCS#10, hex,
// subject CN=its id); activation issues its certificate, signed by this agency's own CA. A daily-totals
// or event document carries <Signature><SignatureValue>hex</SignatureValue><X509Certificate>hex
// </X509Certificate></Signature> before its closing tag: the signature (ECDSA, SHA-256) of the
// document without that element, and the certificate issued to the device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace AgencyStandIn
{
    partial class Device
    {
        public byte[] PublicKey;
        public string CfTecnico, PIvaLab, CfEsercente, DataMessaInServizio;
        public bool Active;
        public byte[] Certificate;
        public int LastProgressivo;
    }

    partial class Agency
    {
        /// <summary>Codes of the answers: 409 conflicts as the program reads them (14, 15), the refusals.</summary>
        const int OK = 0, INVALID_DOCUMENT = 2, INVALID_DATA = 3, UNKNOWN_DEVICE = 6, NOT_ACTIVE = 7, BAD_SIGNATURE = 8,
            CLOSURE_BEFORE_PREVIOUS = 14, NOT_PERMITTED_IN_STATE = 15;

        /// <summary>Reason codes each event type takes.</summary>
        static readonly Dictionary<string, string[]> EventReasons = new Dictionary<string, string[]>
        {
            { "FS", new[] { "00600", "00601", "00607", "00608" } },
            { "DA", new[] { "00601", "00603", "00604" } },
            { "DI", new[] { "00601", "00606", "00609" } }
        };

        /// <summary>The agency's certification authority, made at start.</summary>
        X509Certificate2 Authority;
        /// <summary>Every signed document received, as received, accepted or not.</summary>
        readonly List<string> Received = new List<string>();

        void RegisterDevices()
        {
            ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            CertificateRequest ca = new CertificateRequest("CN=Agency stand-in CA", key, HashAlgorithmName.SHA256);
            ca.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            Authority = ca.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(20));

            Routes["POST /censimento"] = Census;
            Routes["POST /attivazione"] = Activation;
            Routes["POST /corrispettivi"] = request => SignedDocument(request, "DatiCorrispettivi", DailyTotals);
            Routes["POST /eventi"] = request => SignedDocument(request, "Evento", Event);
        }

        static Response Esito(int status, int code, string description, string more = "")
        {
            return new Response(status, "<Esito><Codice>" + code + "</Codice><Descrizione>" + description + "</Descrizione>" + more + "</Esito>");
        }

        static XmlDocument Parse(string text)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(text);
                return doc;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        static string Text(XmlDocument doc, string element)
        {
            XmlNodeList nodes = doc.GetElementsByTagName(element);
            return nodes.Count > 0 ? nodes[0].InnerText : "";
        }

        static bool FiscalCode(string code)
        {
            return Regex.IsMatch(code, "^[A-Z0-9]{16}$") || VatNumber(code);
        }

        static bool VatNumber(string code)
        {
            return Regex.IsMatch(code, "^[0-9]{11}$");
        }

        /// <summary>The certification request of a document (its signature checked), or null.</summary>
        static CertificateRequest SigningRequest(XmlDocument doc)
        {
            try
            {
                return CertificateRequest.LoadSigningRequest(Convert.FromHexString(Text(doc, "CSR")), HashAlgorithmName.SHA256);
            }
            catch (Exception)
            {
                return null;
            }
        }

        static string DeviceId(CertificateRequest request)
        {
            return request.SubjectName.Name.Replace("CN=", "");
        }

        /// <summary>Registers a device; the same device with the same key again is a conflict, a new key registers it anew (not active).</summary>
        Response Census(Request request)
        {
            XmlDocument doc = Parse(request.Body);
            if (doc == null)
                return Esito(400, INVALID_DOCUMENT, "Documento non valido");
            if (!FiscalCode(Text(doc, "CFTecnico")) || !VatNumber(Text(doc, "PIVALaboratorio")))
                return Esito(400, INVALID_DATA, "Dati del tecnico non validi");
            CertificateRequest csr = SigningRequest(doc);
            if (csr == null)
                return Esito(400, INVALID_DOCUMENT, "Richiesta di certificato non valida");
            byte[] publicKey = csr.PublicKey.ExportSubjectPublicKeyInfo();
            Device device;
            if (Devices.TryGetValue(DeviceId(csr), out device) && device.PublicKey.SequenceEqual(publicKey))
                return Esito(409, NOT_PERMITTED_IN_STATE, "Dispositivo gia' censito");
            device = new Device { Id = DeviceId(csr), CensusDate = DateTime.Now, PublicKey = publicKey, CfTecnico = Text(doc, "CFTecnico"), PIvaLab = Text(doc, "PIVALaboratorio") };
            Devices[device.Id] = device;
            return Esito(200, OK, "Dispositivo censito", "<IdDispositivo>" + device.Id + "</IdDispositivo>");
        }

        /// <summary>Activates a registered device (again only with Forza) and issues its certificate.</summary>
        Response Activation(Request request)
        {
            XmlDocument doc = Parse(request.Body);
            if (doc == null)
                return Esito(400, INVALID_DOCUMENT, "Documento non valido");
            CertificateRequest csr = SigningRequest(doc);
            if (csr == null)
                return Esito(400, INVALID_DOCUMENT, "Richiesta di certificato non valida");
            Device device;
            if (!Devices.TryGetValue(DeviceId(csr), out device) || !device.PublicKey.SequenceEqual(csr.PublicKey.ExportSubjectPublicKeyInfo()))
                return Esito(404, UNKNOWN_DEVICE, "Dispositivo non censito");
            if (!FiscalCode(Text(doc, "CFTecnico")) || !VatNumber(Text(doc, "PIVALaboratorio")) || !FiscalCode(Text(doc, "CFEsercente")))
                return Esito(400, INVALID_DATA, "Dati non validi");
            if (device.Active && Text(doc, "Forza") != "1")
                return Esito(409, NOT_PERMITTED_IN_STATE, "Dispositivo gia' attivo");
            byte[] serial = new byte[8];
            RandomNumberGenerator.Fill(serial);
            serial[0] &= 0x7F;
            device.Certificate = csr.Create(Authority, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(8), serial).RawData;
            device.Active = true;
            device.CfEsercente = Text(doc, "CFEsercente");
            device.DataMessaInServizio = Text(doc, "DataMessaInServizio");
            return Esito(200, OK, "Dispositivo attivato", "<Certificato>" + Convert.ToHexString(device.Certificate) + "</Certificato>");
        }

        /// <summary>Takes a signed document of an active device whose certificate this agency issued, then hands it to the service.</summary>
        Response SignedDocument(Request request, string root, Func<Device, XmlDocument, Response> service)
        {
            Received.Add(request.Body);
            Match signature = Regex.Match(request.Body, "<Signature><SignatureValue>([0-9A-F]*)</SignatureValue><X509Certificate>([0-9A-F]*)</X509Certificate></Signature>");
            if (!signature.Success)
                return Esito(400, INVALID_DOCUMENT, "Firma assente");
            byte[] certificate = Convert.FromHexString(signature.Groups[2].Value);
            Device device = Devices.Values.FirstOrDefault(d => d.Certificate != null && d.Certificate.SequenceEqual(certificate));
            if (device == null)
                return Esito(403, UNKNOWN_DEVICE, "Certificato non rilasciato a un dispositivo censito");
            if (!device.Active)
                return Esito(403, NOT_ACTIVE, "Dispositivo non attivo");
            string signed = request.Body.Remove(signature.Index, signature.Length);
            using (ECDsa key = X509CertificateLoader.LoadCertificate(certificate).GetECDsaPublicKey())
            {
                if (!key.VerifyData(Encoding.UTF8.GetBytes(signed), Convert.FromHexString(signature.Groups[1].Value), HashAlgorithmName.SHA256))
                    return Esito(403, BAD_SIGNATURE, "Firma non valida");
            }
            XmlDocument doc = Parse(signed);
            if (doc == null || doc.DocumentElement.Name != root)
                return Esito(400, INVALID_DOCUMENT, "Documento non valido");
            return service(device, doc);
        }

        /// <summary>Daily totals: each closure number once, in order.</summary>
        Response DailyTotals(Device device, XmlDocument doc)
        {
            int progressivo;
            if (!int.TryParse(Text(doc, "Progressivo"), out progressivo) || doc.GetElementsByTagName("DatiRT").Count == 0)
                return Esito(400, INVALID_DOCUMENT, "Documento non valido");
            if (progressivo <= device.LastProgressivo)
                return Esito(409, CLOSURE_BEFORE_PREVIOUS, "Chiusura non successiva all'ultima acquisita");
            device.LastProgressivo = progressivo;
            return Esito(200, OK, "Corrispettivi acquisiti", "<IdDispositivo>" + device.Id + "</IdDispositivo><Progressivo>" + progressivo + "</Progressivo>");
        }

        /// <summary>Events: deactivation and decommissioning end the device's activation.</summary>
        Response Event(Device device, XmlDocument doc)
        {
            string[] reasons;
            if (!EventReasons.TryGetValue(Text(doc, "Tipo"), out reasons) || !reasons.Contains(Text(doc, "Codice")))
                return Esito(400, INVALID_DATA, "Evento non valido");
            if (Text(doc, "Tipo") != "FS")
                device.Active = false;
            return Esito(200, OK, "Evento registrato");
        }
    }
}
