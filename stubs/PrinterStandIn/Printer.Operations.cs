// Printer stand-in: the printer's own operations (PrinterApi.Printer.cs). It keeps what it is told:
// machine state and service-life events (the fiscal memory), the documents printed (the electronic
// journal), VAT ventilation, firmware licence and the uploaded firmware, and rewrites the status
// file (Files[STATUS_FILE], INI) after each change.
// 1015 status string: [0] machine state 0-7, [1] day open, [2] VAT ventilation, [3] licence,
//      [4-7] Z number, [8-11] journal number, [32] technical intervention, 53 characters.
// 1101 extended version: serial number, software version, its release, declaration no. at [73],
//      its date at [79]. 1102 fiscal id. 2001-2004 fiscalization, in service, regression, start of
//      intervention. 2010 new journal. 2020 fiscal memory XML; 2021 + ddMMyy + ddMMyy journal XML.
//      2030 + type + dates prints a report. 2040 VAT ventilation "0"/"1", 2041 switches it.
// 3001-3003 non-fiscal document (open, row attr+length(2)+text, close) into the journal.
// 5010 + 0/1 licence; 5011 + length(10) opens the firmware upload, 5012 + length(3) + hex adds a
//      block, 5013 + sum(10) closes it ("ERR12" when the byte sum differs), 5014 loads it: an image
//      that begins with a .LZS header's name ("FUSION ...") and release brings its version (1003, 1101,
//      status file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace PrinterStandIn
{
    partial class Printer
    {
        /// <summary>0 not used, 1 no RT, 2 census, 3 activated, 4 in service, 5 deactivated, 6 regression, 7 dismissed.</summary>
        int MachineState = 0;
        bool InterventionRunning = false;
        bool VatVentilation = false;
        bool FwLicence = true;
        /// <summary>The installed firmware image (5014) and the one being uploaded.</summary>
        byte[] Firmware = new byte[0];
        List<byte> FwUpload = new List<byte>();
        /// <summary>Electronic journal: its number and the documents printed on it, with their date.</summary>
        int EJNumber = 1;
        readonly List<Tuple<DateTime, XElement>> Journal = new List<Tuple<DateTime, XElement>>();
        XElement openDocument;
        /// <summary>Service-life events in the fiscal memory.</summary>
        readonly List<XElement> FiscalEvents = new List<XElement>();
        string SoftwareVersion = "01.00.05", SoftwareRelease = "05/03/21 10:20", Declaration = "0123", DeclarationDate = "05/03/2021";

        static char Bit(bool value)
        {
            return value ? '1' : '0';
        }

        string RTStatus()
        {
            char[] status = new string('0', 53).ToCharArray();
            status[0] = (char)('0' + MachineState);
            status[1] = Bit(DayOpen);
            status[2] = Bit(VatVentilation);
            status[3] = Bit(FwLicence);
            (ZNumber % 10000).ToString("0000").CopyTo(0, status, 4, 4);
            (EJNumber % 10000).ToString("0000").CopyTo(0, status, 8, 4);
            status[32] = Bit(InterventionRunning);
            return new string(status);
        }

        /// <summary>The status file as the library reads it (first section, key=value).</summary>
        void WriteStatusFile()
        {
            string text = "[STATUS]\r\nserial_number=" + SerialNumber + "\r\nfw_rel=" + FirmwareVersion
                + "\r\nfw_rel_label=FUSION " + FirmwareVersion + "\r\nrt_status=" + MachineState
                + "\r\nz_count=" + ZNumber + "\r\nn_ej=" + EJNumber + "\r\nin_ventilazione=" + Bit(VatVentilation) + "\r\n";
            Files[STATUS_FILE] = Encoding.Latin1.GetBytes(text);
        }

        /// <summary>Records a service-life event and the state it leads to.</summary>
        string ServiceEvent(string name, int state)
        {
            MachineState = state;
            FiscalEvents.Add(new XElement("Evento", new XAttribute("tipo", name), new XAttribute("data", PrinterClock().ToString("s"))));
            WriteStatusFile();
            return "";
        }

        void JournalAdd(XElement document)
        {
            Journal.Add(Tuple.Create(PrinterClock(), document));
        }

        string JournalXml(string range)
        {
            DateTime from = DateTime.MinValue, to = DateTime.MaxValue;
            if (range.Length == 12)
            {
                DateTime.TryParseExact(range.Substring(0, 6), "ddMMyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out from);
                DateTime.TryParseExact(range.Substring(6), "ddMMyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out to);
            }
            return new XElement("MemoriaDettaglio", new XAttribute("matricola", SerialNumber), new XAttribute("dgfe", EJNumber),
                Journal.Where(d => d.Item1.Date >= from && d.Item1.Date <= to).Select(d => new XElement(d.Item2))).ToString();
        }

        void RegisterOperations()
        {
            WriteStatusFile();
            Handlers["1015"] = message => RTStatus();
            Handlers["1101"] = message => (SerialNumber + " " + SoftwareVersion + " " + SoftwareRelease + " FW " + FirmwareVersion)
                .PadRight(73) + Declaration + "  " + DeclarationDate;
            Handlers["1102"] = message => SerialNumber;

            Handlers["2001"] = message => ServiceEvent("FISCALIZZAZIONE", 1);
            Handlers["2002"] = message => ServiceEvent("IN_SERVIZIO", 4);
            Handlers["2003"] = message => ServiceEvent("REGRESSO", 6);
            Handlers["2004"] = message =>
            {
                InterventionRunning = true;
                return "";
            };
            Handlers["2010"] = message =>
            {
                EJNumber++;
                Journal.Clear();
                WriteStatusFile();
                return "";
            };
            Handlers["2020"] = message => new XElement("MemoriaRiepilogo", new XAttribute("matricola", SerialNumber),
                new XAttribute("stato", MachineState), new XAttribute("chiusure", ZNumber), FiscalEvents).ToString();
            Handlers["2021"] = message => JournalXml(message.Substring(4));
            Handlers["2030"] = message =>
            {
                JournalAdd(new XElement("Report", new XAttribute("tipo", message.Substring(4, 1)), new XAttribute("periodo", message.Substring(5))));
                return "";
            };
            Handlers["2040"] = message => Bit(VatVentilation).ToString();
            Handlers["2041"] = message =>
            {
                VatVentilation = !VatVentilation;
                WriteStatusFile();
                return "";
            };

            Handlers["3001"] = message =>
            {
                openDocument = new XElement("DocumentoNonFiscale");
                return "";
            };
            Handlers["3002"] = message =>
            {
                if (openDocument != null)
                    openDocument.Add(new XElement("Riga", message.Length > 7 ? message.Substring(7) : ""));
                return "";
            };
            Handlers["3003"] = message =>
            {
                if (openDocument != null)
                    JournalAdd(openDocument);
                openDocument = null;
                return "";
            };

            Handlers["5010"] = message =>
            {
                FwLicence = message.Substring(4) == "1";
                return "";
            };
            Handlers["5011"] = message =>
            {
                FwUpload = new List<byte>();
                return "";
            };
            Handlers["5012"] = message =>
            {
                FwUpload.AddRange(Convert.FromHexString(message.Substring(7)));
                return "";
            };
            Handlers["5013"] = message =>
                FwUpload.Sum(b => (long)b) % 0x100000000L == long.Parse(message.Substring(4)) ? "" : FS_ERR;
            Handlers["5014"] = message =>
            {
                Firmware = FwUpload.ToArray();
                // an image that begins with its own header (name, release v1 v2 v3 at 36-38) runs its version
                if (Firmware.Length >= 40 && Encoding.ASCII.GetString(Firmware, 0, 7) == "FUSION ")
                {
                    FirmwareVersion = string.Format("{0}.{1:00}.{2:00}", Firmware[36], Firmware[37], Firmware[38]);
                    WriteStatusFile();
                }
                return "";
            };
        }
    }
}
