using System;
using UtilityRTLib.Enum;
using UtilityRTLib.Utils;

namespace UtilityRTLib
{
    // SKELETON (issue 4): the printer operations. Bodies to be written.
    public partial class PrinterApi
    {
        public AEResponse PerformGetFWVersion() { throw new NotImplementedException(); }
        public AEResponse PerformGetFWVersionExtended() { throw new NotImplementedException(); }
        public AEResponse performGetRTStatus(bool print) { throw new NotImplementedException(); }
        public AEResponse PerformGetFiscalID() { throw new NotImplementedException(); }
        public bool checkDayOpen() { throw new NotImplementedException(); }
        public AEResponse PerformPrinterFiscalization() { throw new NotImplementedException(); }
        public AEResponse PerformInServizio() { throw new NotImplementedException(); }
        public AEResponse PerformRegresso() { throw new NotImplementedException(); }
        public AEResponse PerformStartInterventoTecnico() { throw new NotImplementedException(); }
        public AEResponse PerformNewEJ() { throw new NotImplementedException(); }
        public AEResponse PerformInitEJDir() { throw new NotImplementedException(); }
        public AEResponse PerformGetFileList(string path) { throw new NotImplementedException(); }
        public AEResponse performReadFile(string fileName) { throw new NotImplementedException(); }
        public AEResponse PerformKeExportXML_MF() { throw new NotImplementedException(); }
        public AEResponse PerformKeExportXML_EJ(string fromDate, string toDate) { throw new NotImplementedException(); }
        public AEResponse PerformPrintReport(PrinterReportType type, string fromDate, string toDate) { throw new NotImplementedException(); }
        public AEResponse performGetVatSettings() { throw new NotImplementedException(); }
        public AEResponse performSetVatSettings() { throw new NotImplementedException(); }
        public int PerformFwLicenceSet(int enable) { throw new NotImplementedException(); }
        public long verifyUpgFileVersion(byte[] file) { throw new NotImplementedException(); }
        public bool verifyUpgFileSignature(byte[] file) { throw new NotImplementedException(); }
        public AEResponse PerformFwLocalUpdateOpenFile(int length) { throw new NotImplementedException(); }
        public AEResponse PerformFwLocalUpdateSendFile(byte[] block, int length) { throw new NotImplementedException(); }
        public AEResponse PerformFwLocalUpdateCloseFile(long checksum) { throw new NotImplementedException(); }
        public AEResponse PerformFwLocalUpdateLoadFirmware() { throw new NotImplementedException(); }
    }
}
