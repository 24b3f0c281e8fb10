using System;
using System.IO.Ports;
using System.Reflection;
using Custom.GarraTo;
using Custom.GarraTo.Enums;
using UtilityRTLib.ResponseApi;
using UtilityRTLib.Utils;

namespace UtilityRTLib
{
    /// <summary>
    /// The printer as the program sees it: the link (this file) and the operations built on it
    /// (the other PrinterApi.*.cs files).
    /// </summary>
    [Obfuscation(Feature = "preserve-identity")]
    public partial class PrinterApi
    {
        private GarraTo garraTo = new GarraTo();

        /// <summary>
        /// Selects the framed protocol whose replies sendCommandAndResponse unwraps.
        /// </summary>
        public void InitLibrary()
        {
            garraTo.CurrentProtocol = ProtocolTypeEnum.Custom;
        }

        public static string GetLibInfo()
        {
            return typeof(PrinterApi).Assembly.GetName().Version.ToString();
        }

        public string GetVersion()
        {
            return garraTo.CEFGetVersion();
        }

        public PrinterMessage OpenConnection(int baudRate, int dataBits, StopBits stopBits, Parity parity, string portName,
            Handshake handshake, bool dtr, bool rts)
        {
            int result = garraTo.CEFOpen(baudRate, dataBits, stopBits, parity, portName, handshake, dtr, rts);
            return new PrinterMessage(result, Errors.getErrorDesc(result));
        }

        public void CloseConnection()
        {
            garraTo.CEFClose();
        }

        public bool isConnected()
        {
            return garraTo.SerialPortIsOpened || garraTo.EthernetPortIsOpened || garraTo.USBPortIsOpened;
        }

        /// <summary>
        /// Sends a command and drops its reply, so that the next command reads its own.
        /// </summary>
        public void sendCommand(string command)
        {
            sendCommandAndResponse(command);
        }

        /// <summary>
        /// Sends raw bytes, announced before by a 7406 command.
        /// </summary>
        public void sendCommandRaw(byte[] buffer)
        {
            garraTo.CEFWriteRaw(buffer);
        }

        /// <summary>
        /// Sends a command and returns the printer's payload in printerResponse; a printer error
        /// arrives there as "ERRnn" with errorCode 0, a link error in errorCode/errorDesc.
        /// </summary>
        public APIReadResponse sendCommandAndResponse(string command)
        {
            string response = "";
            int result = garraTo.CEFWrite(command);
            if (result == 0)
                result = garraTo.CEFRead(command, out response);
            if (result != 0)
                return new APIReadResponse(result, Errors.getErrorDesc(result), "");
            return new APIReadResponse(0, Errors.getErrorDesc(0), GeneralFunctions.filterResponseCustomProtocol(response));
        }
    }
}
