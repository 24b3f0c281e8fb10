// Printer stand-in: the printer's side of the tax agency exchanges (codes 8001-8004): the device key
// pair made and kept on the printer, its certification request, the signature of a hash, and the
// daily closure (Z) that writes the Z file as INI text and closes the day.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PrinterStandIn
{
    partial class Printer
    {
        /// <summary>The device key pair (ECDSA P-256), null until 8001 makes one.</summary>
        ECDsa DeviceKey;

        void RegisterAgency()
        {
            // new key pair
            Handlers["8001"] = message =>
            {
                DeviceKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
                return "";
            };
            // certification request (PKCS#10, hex) of the current key, subject CN=serial number
            Handlers["8002"] = message => DeviceKey == null ? "ERR12"
                : Convert.ToHexString(new CertificateRequest("CN=" + SerialNumber, DeviceKey, HashAlgorithmName.SHA256).CreateSigningRequest());
            // "8003" + SHA-256 hash (hex): its signature (hex, r|s)
            Handlers["8003"] = message => DeviceKey == null || message.Length != 4 + 64 ? "ERR12"
                : Convert.ToHexString(DeviceKey.SignHash(Convert.FromHexString(message.Substring(4))));
            // daily closure: the Z file, the day closed, a technical intervention ended, the closure
            // number (4 digits)
            Handlers["8004"] = message =>
            {
                ZNumber++;
                DayOpen = false;
                InterventionRunning = false;
                Files[Z_FILE] = Encoding.Latin1.GetBytes(ZFileText());
                WriteStatusFile();
                return ZNumber.ToString("0000");
            };
        }

        /// <summary>The Z file of the closure just made, in the sections FSysReadFileZAsXML reads; no sales are kept, so all totals are zero.</summary>
        string ZFileText()
        {
            StringBuilder z = new StringBuilder();
            z.Append("[GENERALI]\nZNUM=" + ZNumber.ToString("0000") + "\nVERSIONE=7\nDATA=" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")
                + "\nSIMULAZIONE=0\nMODODEMO=0\nVENTILAZIONE_IVA=0\n");
            string amounts = "AMMONTARE=0.00\nRESI=0.00\nANNULLI=0.00\nIMPORTOPARZIALE=0.00\nBENINSOSPESO=0.00\nNONRISCOSSOSERVIZI=0.00\n"
                + "NONRISCOSSOFATTURE=0.00\nTOTALEDAFATTURERT=0.00\nNONRISCOSSODCRASSN=0.00\nNONRISCOSSOOMAGGIO=0.00\n";
            string[] rates = { "22.00", "10.00", "5.00", "4.00", "0.00" };
            for (int i = 0; i < rates.Length; i++)
                z.Append("[IVA_0" + (i + 1) + "]\nALIQUOTA=" + rates[i] + "\nIMPOSTA=0.00\n" + amounts);
            for (int i = 1; i <= 6; i++)
                z.Append("[NATURA_0" + i + "]\n" + amounts);
            z.Append("[TOTALI]\nNUMERODOCCOMMERCIALI=0\nPAGATOCONTANTI=0.00\nPAGATOELETTRONICO=0.00\nSCONTOAPAGARE=0.00\nPAGATOTICKET=0.00\nNUMEROTICKET=0\n");
            return z.ToString();
        }
    }
}
