using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Reflection;
using System.Text;

using Custom.GarraTo.Enums;
using Custom.GarraTo.Log;
using Custom.GarraTo.PrinterCodePages;
using Custom.GarraTo.ProtocolCommands;

namespace Custom.GarraTo
{
    /// <summary>
    /// Facade over one serial, Ethernet or USB link. The open methods refuse to open a second kind
    /// of link while another is open, and every write or read goes to the first open link in the
    /// order serial, Ethernet, USB.
    /// </summary>
    public class GarraTo
    {
        /// <summary>
        /// Serial Port
        /// </summary>
        private ComSerial _serialPort;
        /// <summary>
        /// Ethernet Port
        /// </summary>
        private ComEthernet _ethPort;
        /// <summary>
        /// USB Port
        /// </summary>
        private ComUSB _usbPort;
        /// <summary>
        /// Constant value for minimal RX timeout for CEFRead
        /// </summary>
        private const int MINIMUM_RX_TIMEOUT = 8000;
        /// <summary>
        /// Current protocol counter (between 0 and 99)
        /// </summary>
        private int _counter;

        /// <summary>
        /// Serial port open status
        /// </summary>
        public bool SerialPortIsOpened
        {
            // Reads the field directly, so it relies on the constructor having created the port
            // objects.
            get { return _serialPort.IsOpened; }
        }
        /// <summary>
        /// Ethernet port open status
        /// </summary>
        public bool EthernetPortIsOpened
        {
            get { return _ethPort.Connected; }
        }
        /// <summary>
        /// USB port open status
        /// </summary>
        public bool USBPortIsOpened
        {
            get { return _usbPort.IsOpened; }
        }

        /// <summary>
        /// Possible values for current protocol
        /// </summary>
        public ProtocolTypeEnum CurrentProtocol { get; set; }
        /// <summary>
        /// Possible values for encoding type.
        /// </summary>
        public EncodingTypeEnum EncodingType { get; set; }
         /// <summary>
        /// Current log level
        /// </summary>
        public LogLevelEnum LogLevel
        {
            // The level lives in the shared AppLog, so setting it on one instance changes it for
            // every instance.
            get { return AppLog.LogLevel; }
            set { AppLog.LogLevel = value; }
        }
         /// <summary>
        /// USB printers' list
        /// </summary>
        public List<string> USBPrinterList
        {
            get
            {
                // Always returns a list, empty when no USB port object exists or no printers were
                // found.
                var resultList = new List<string>();
                if (_usbPort != null)
                {
                    // Refreshes the device list before reading it, so every get rescans the USB
                    // bus.
                    _usbPort.CountDevice();
                    if (_usbPort.printerList != null)
                    {
                        for (int i = 0; i < _usbPort.printerList.Count; i++)
                        {
                            resultList.Add(_usbPort.printerList[i].SerialNumber);
                        }
                    }
                }
                return resultList;
            }
        }
        /// <summary>
        /// Custom character for ACK
        /// </summary>
        public char CharACK { get; set;}
        /// <summary>
        /// Custom character for NACK
        /// </summary>
        public char CharNACK { get; set; }
        /// <summary>
        /// Custom character for STX
        /// </summary>
        public char CharSTX { get; set; }
        /// <summary>
        /// Custom character for ETX
        /// </summary>
        public char CharETX { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public GarraTo()
        {
            // Creates all three port objects so the open-status properties can be read before any
            // open call.
            CheckForPortInstance();

            // Default values for printable chars
            CharACK = '\0';
            // A zero character means "drop this control byte from the response" in CEFRead, so by
            // default STX, ETX, ACK and NACK do not appear in returned strings.
            CharNACK = '\0';
            CharSTX = '\0';
            CharETX = '\0';

            // Default value for EncodingType
            EncodingType = EncodingTypeEnum.Standard;
        }

        /// <summary>
        /// Returns the frame counter to its first value.
        /// </summary>
        void ResetCounter()
        {
            _counter = 0;
        }

        /// <summary>
        /// Get the current counter that will be used for next message
        /// </summary>
        /// <returns></returns>
        internal int GetCounter()
        {
            // Hands out 0 to 99 and wraps: 98 returns 98 and moves to 99, 99 returns 99 and moves
            // to 0.
            int resultCounter = 0;
            if (_counter < 0 || _counter > 99)
            {
                // An out-of-range counter is reset and this call returns 0, so the next call also
                // returns 0.
                ResetCounter();
            }
            else if (_counter < 99)
            {
                resultCounter = _counter;
                _counter++;
            }
            else if (_counter == 99)
            {
                resultCounter = _counter;
                ResetCounter();
            }
            return resultCounter;
        }
        /// <summary>
        /// Create byte[] buffer based on string message
        /// </summary>
        /// <param name="counter"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private byte[] CreateMessageBuffer(string counter, string message)
        {
            // Frame layout is STX, two-digit counter, '0', message, two-digit checksum, ETX.
            var cheksum = 0;
            var cSTX = (char)ProtocolCommand.STX;
            var cETX = (char)ProtocolCommand.ETX;
            var cZERO = Convert.ToChar(0x30); // 48
            // Pads single digits so the counter field is always two characters, e.g. counter 7
            // becomes "07".
            counter = counter.PadLeft(2, '0');
            var counterChars = counter.ToCharArray();
            var messageChars = message.ToCharArray();
            // The checksum covers the '0', the counter digits and the message bytes, but not STX
            // or ETX.
            cheksum += Convert.ToInt32(cZERO);
            for (var i = 0; i < counterChars.Length; i++)
            {
                var code = Convert.ToInt32(counterChars[i]);
                cheksum += code;
            }
            for (var j = 0; j < messageChars.Length; j++)
            {
                // Message characters are summed as the bytes of the active custom encoding,
                // matching how the frame is later encoded, while the counter digits are plain
                // ASCII.
                var code = CustomEncoding.GetByteFromChar(messageChars[j]);
                cheksum += code;
            }
            // Keeps only the last two decimal digits. For counter "05" and message "A" (65 in
            // plain ASCII), 48+48+53+65 = 214, so the checksum field is "14".
            cheksum %= 100;
            return
                CustomEncoding.GetBytesFromString(string.Format("{0}{1}{2}{3}{4}{5}", cSTX, counter, cZERO, message,
                    cheksum.ToString().PadLeft(2, '0'), cETX));
        }

        /// <summary>
        /// CEFGetVersion is used to return the GarraTo DLL version.
        /// Use this method to check for a right use of the library or to check for a newer version
        /// </summary>
        /// <returns>Full DLL version number as string</returns>
        public string CEFGetVersion()
        {
            // Reports the file version of this assembly, not the assembly version.
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        /// <summary>
        /// CEFOpen opens the serial port according to the passed parameters
        /// </summary>
        /// <param name="baudRate">Baudrate for serial communication</param>
        /// <param name="dataBits">Number of data bits</param>
        /// <param name="stopBits">Stop bits</param>
        /// <param name="parity">Parity</param>
        /// <param name="portName">Port name</param>
        /// <param name="handshake">Handshake (None is suggested)</param>
        /// <param name="dtr">DTR status (suggested to set to true)</param>
        /// <param name="rts">RTS status (suggested to set to true)</param>
        /// <returns>Error code, 0 if the port has been opened</returns>
        public int CEFOpen(int baudRate, int dataBits, StopBits stopBits, Parity parity, string portName,
            Handshake handshake, bool dtr, bool rts)
        {
            AppLog.LogMessageOnFile(string.Format("CEFOpen(baudRate {0}, dataBits {1}, stopBits {2}, parity {3}, " +
                                                  "portName {4}, handshake {5}, dtr {6}, rts {7})",
                                                  baudRate, dataBits, stopBits, parity, portName, handshake, dtr, rts));

            // Sent once right after opening to prove that a device answers on the link.
            const string cmdEmptyChannel = "1109";
            string responseEmptyChannel = String.Empty;
            int result = CEFOpenUnSafe(baudRate, dataBits, stopBits, parity, portName, handshake, dtr, rts);
            if (result == 0)
            {
                // Writing also uses up a counter value, so the first framed user command after
                // opening does not start at 0.
                result = CEFWrite(cmdEmptyChannel);
            }
            if (result == 0)
            {
                result = CEFRead(cmdEmptyChannel, out responseEmptyChannel);
            }
            // A link that opened but did not answer the test is closed again, so a nonzero return
            // leaves no serial port open.
            if (result != 0 && SerialPortIsOpened)
            {
                CEFClose();
            }
            AppLog.LogMessageOnFile(string.Format("CEFOpen exit with value {0}", result));
            return result;
        }

        /// <summary>
        /// This method does not check for the communication port.
        /// Use if you know that connection with the machine is effective.
        /// CEFOpenUnSafe opens the serial port according to the passed parameters
        /// </summary>
        /// <param name="baudRate">Baudrate for serial communication</param>
        /// <param name="dataBits">Number of data bits</param>
        /// <param name="stopBits">Stop bits</param>
        /// <param name="parity">Parity</param>
        /// <param name="portName">Port name</param>
        /// <param name="handshake">Handshake (None is suggested)</param>
        /// <param name="dtr">DTR status (suggested to set to true)</param>
        /// <param name="rts">RTS status (suggested to set to true)</param>
        /// <returns>Error code, 0 if the port has been opened</returns>
        public int CEFOpenUnSafe(int baudRate, int dataBits, StopBits stopBits, Parity parity, string portName,
            Handshake handshake, bool dtr, bool rts)
        {
            AppLog.LogMessageOnFile(string.Format("CEFOpenUnSafe(baudRate {0}, dataBits {1}, stopBits {2}, parity {3}, " +
                                                  "portName {4}, handshake {5}, dtr {6}, rts {7})",
                                                  baudRate, dataBits, stopBits, parity, portName, handshake, dtr, rts));

            // The encoding is rebuilt on every open, so a change to EncodingType only takes effect
            // at the next open.
            OpenBaseOperation();
            int result = ErrorCodesEnum.ERROR_CONNECTION;
            CheckForPortInstance();
            // Only one kind of link may be open, so an open Ethernet or USB link is reported and
            // the serial port is left untouched.
            if (EthernetPortIsOpened)
            {
                result = ErrorCodesEnum.ERROR_OPENETH_ALREADYOPENECLOSE;
            }
            else if (USBPortIsOpened)
            {
                result = ErrorCodesEnum.ERROR_OPENUSB_ALREADYOPENECLOSE;
            }
            else if (_serialPort.OpenPort(baudRate, dataBits, stopBits, parity, portName, handshake, dtr, rts))
            {
                result = ErrorCodesEnum.NO_ERROR;
            }
            else
            {
                result = ErrorCodesEnum.ERROR_CONNECTION;
            }
            AppLog.LogMessageOnFile(string.Format("CEFOpenUnSafe exit with value {0}", result));
            return result;
        }

        /// <summary>
        /// CEFOpenEth opens the Ethernet RS422 adapter connection according to the passed parameters
        /// </summary>
        /// <param name="ipAdress">Adapter IP Address</param>
        /// <param name="port">Adapter port number</param>
        /// <returns>Error code, 0 if the connection has been opened</returns>
        public int CEFOpenEth(string ipAdress, int port)
        {
            AppLog.LogMessageOnFile(string.Format("CEFOpenEth(ipAdress {0}, port {1})", ipAdress, port));

            // Same test command as the serial open, which closes the link again if there is no
            // answer.
            const string cmdEmptyChannel = "1109";
            var responseEmptyChannel = String.Empty;
            var result = CEFOpenEthUnSafe(ipAdress, port);
            if (result == 0)
            {
                result = CEFWrite(cmdEmptyChannel);
            }
            if (result == 0)
            {
                result = CEFRead(cmdEmptyChannel, out responseEmptyChannel);
            }
            if (result != 0 && EthernetPortIsOpened)
            {
                CEFClose();
            }
            AppLog.LogMessageOnFile(string.Format("CEFOpenEth exit with value {0}", result));

            return result;
        }

        /// <summary>
        ///  CEFOpenEth opens the Ethernet RS422 adapter connection according to the passed parameters
        /// </summary>
        /// <param name="ipAdress">Adapter IP Address</param>
        /// <param name="port">Adapter port number</param>
        /// <returns>Error code, 0 if the connection has been opened</returns>
        public int CEFOpenEthUnSafe(string ipAdress, int port)
        {
            AppLog.LogMessageOnFile(string.Format("CEFOpenEthUnSafe(ipAdress {0}, port {1})", ipAdress, port));

            OpenBaseOperation();
            int result = ErrorCodesEnum.ERROR_CONNECTION;
            CheckForPortInstance();
            // Address and port are stored before the conflict checks, so they change even when the
            // open is refused.
            _ethPort.Adress = ipAdress;
            _ethPort.Port = port;
            if (SerialPortIsOpened)
            {
                result = ErrorCodesEnum.ERROR_OPENSERIAL_ALREADYOPENECLOSE;
            }
            else if (USBPortIsOpened)
            {
                result = ErrorCodesEnum.ERROR_OPENUSB_ALREADYOPENECLOSE;
            }
            else if (_ethPort.Connect())
            {
                result = ErrorCodesEnum.NO_ERROR;
            }
            else
            {
                result = ErrorCodesEnum.ERROR_CONNECTION;
            }
            AppLog.LogMessageOnFile(string.Format("CEFOpenEthUnSafe exit with value {0}", result));
            return result;
        }

        /// <summary>
        /// CEFOpenUSB opens the virtual USB port connection according to the passed parameters
        /// </summary>
        /// <param name="deviceLabel">Device label</param>
        /// <returns>Error code, 0 if the device has been opened</returns>
        public int CEFOpenUSB(string deviceLabel)
        {
            AppLog.LogMessageOnFile(string.Format("CEFOpenUSB(deviceLabel {0})", deviceLabel));

            const string cmdEmptyChannel = "1109";
            var responseEmptyChannel = String.Empty;
            var result = CEFOpenUSBUnSafe(deviceLabel);
            if (result == 0)
            {
                result = CEFWrite(cmdEmptyChannel);
            }
            if (result == 0)
            {
                result = CEFRead(cmdEmptyChannel, out responseEmptyChannel);
            }
            if (result != 0 && USBPortIsOpened)
            {
                CEFClose();
            }
            AppLog.LogMessageOnFile(string.Format("CEFOpenUSB exit with value {0}", result));

            return result;
        }

        /// <summary>
        /// CEFOpenUSB opens the virtual USB port connection according to the passed parameters
        /// </summary>
        /// <param name="deviceLabel">Device label</param>
        /// <returns>Error code, 0 if the device has been opened</returns>
        public int CEFOpenUSBUnSafe(string deviceLabel)
        {
            AppLog.LogMessageOnFile(string.Format("CEFOpenUSBUnSafe(deviceLabel {0})", deviceLabel));
            OpenBaseOperation();
            int result = ErrorCodesEnum.ERROR_CONNECTION;
            CheckForPortInstance();

            // Refuses if another kind of link is already open.
            if (SerialPortIsOpened)
            {
                result = ErrorCodesEnum.ERROR_OPENSERIAL_ALREADYOPENECLOSE;
            }
            else if (EthernetPortIsOpened)
            {
                result = ErrorCodesEnum.ERROR_OPENETH_ALREADYOPENECLOSE;
            }
            else if (_usbPort.OpenDevice(deviceLabel) == 0)
            {
                result = ErrorCodesEnum.NO_ERROR;
            }
            else
            {
                result = ErrorCodesEnum.ERROR_CONNECTION;
            }
            AppLog.LogMessageOnFile(string.Format("CEFOpenUSBUnSafe exit with value {0}", result));
            return result;
        }

        /// <summary>
        /// CEFClose ensures that the opened channel is closed and safely release all resources
        /// </summary>
        /// <returns>Error code, 0 if the opened channel is closed correctly</returns>
        public int CEFClose()
        {
            AppLog.LogMessageOnFile("CEFClose()");
            int result = ErrorCodesEnum.ERROR_CONNECTION;
            // Closes only the first open link in the order serial, Ethernet, USB. If that close
            // fails, the later kinds are not tried, and with nothing open the result is
            // ERROR_CONNECTION.
            if (SerialPortIsOpened && _serialPort.ClosePort())
            {
                result = ErrorCodesEnum.NO_ERROR;
            }
            else if (EthernetPortIsOpened && _ethPort.CloseConnection())
            {
                result = ErrorCodesEnum.NO_ERROR;
            }
            else if (USBPortIsOpened && _usbPort.CloseConnection())
            {
                result = ErrorCodesEnum.NO_ERROR;
            }
            else
            {
                result = ErrorCodesEnum.ERROR_CONNECTION;
            }
            AppLog.LogMessageOnFile(string.Format("CEFClose exit with value {0}", result));
            return result;
        }
        
        /// <summary>
        /// Write raw buffer to port
        /// </summary>
        /// <param name="inputBuffer">Buffer to write on port</param>
        /// <returns>Error code, 0 if buffer was written</returns>
        public int CEFWriteRaw(byte[] inputBuffer)
        {
            // Sends bytes as given, with no framing or counter, and always in blocking mode.
            bool retVal = false;
            AppLog.LogMessageOnFile(string.Format("CEFWriteRaw(command)"));
            if (SerialPortIsOpened)
            {
                retVal = _serialPort.WriteDataBlock(inputBuffer,true);
            }
            else if (EthernetPortIsOpened)
            {
                retVal = _ethPort.WriteDataBlock(inputBuffer, true);
            }
            else if (USBPortIsOpened)
            {
                retVal = _usbPort.WriteDataBlock(inputBuffer,true);
            }
            else
            {
                int value = ErrorCodesEnum.ERROR_CHANNELNOTINIT;
                AppLog.LogMessageOnFile(string.Format("CEFWriteRaw exit with value {0}", value));
                return value;
            }

            int result;
            if (retVal)
            {
                result = ErrorCodesEnum.NO_ERROR;
            }
            else
            {
                result = ErrorCodesEnum.ERROR_CONNECTION;
            }
            AppLog.LogMessageOnFile(string.Format("CEFWriteRaw exit with value {0}", result));

            // REMEMBER: You may give some time to the printer to elaborate the command
            System.Threading.Thread.Sleep(10);

            return result;
        }

        /// <summary>
        /// CEFWrite sends the data passed as a string
        /// </summary>
        /// <param name="command">Command as string</param>
        /// <returns>Error code, 0 if the data has been sent correctly</returns>
        public int CEFWrite(string command)
        {            
            AppLog.LogMessageOnFile(string.Format("CEFWrite(command {0})", command));
            int result = ErrorCodesEnum.ERROR_CONNECTION;
            bool commOk = false;
            // Takes a counter value before checking for an open link, so even a write that ends
            // with ERROR_CHANNELNOTINIT moves the counter forward.
            byte[] buffer = CreateMessageBuffer(GetCounter().ToString(), command);
            if (SerialPortIsOpened)
            {
                commOk = _serialPort.WriteData(buffer);
            }
            else if (EthernetPortIsOpened)
            {
                commOk = _ethPort.WriteData(buffer);
            }
            else if (USBPortIsOpened)
            {
                commOk = _usbPort.WriteData(buffer);
            }
            else
            {
                result = ErrorCodesEnum.ERROR_CHANNELNOTINIT;
                AppLog.LogMessageOnFile(string.Format("CEFWrite exit with value {0}", result));
                return result;
            }
            if (commOk)
                result = ErrorCodesEnum.NO_ERROR;
            else
                result = ErrorCodesEnum.ERROR_CONNECTION;
            AppLog.LogMessageOnFile(string.Format("CEFWrite exit with value {0}", result));
            return result;
        }

        /// <summary>
        /// CEFRead gets data from the already opened port. If port is not already open, this function will return an error code
        /// </summary>
        /// <param name="command"> Command request to be used for response time evaluation</param>
        /// <param name="commandResponse"> Response received as string from port</param>
        /// <returns>Error code, 0 if the response has been received</returns>
        public int CEFRead(string command, out string commandResponse)
        {
            // Uses the command's own timeout, at least 8000 ms. A positive rxTimeout overrides
            // the timeout worked out from the command.
            return CEFRead(command, out commandResponse, -1);
        }
        /// <summary>
        /// CEFRead gets data from the already opened port. If port is not already open, this function will return an error code
        /// </summary>
        /// <param name="command"> Command request to be used for response time evaluation</param>
        /// <param name="commandResponse"> Response received as string from port</param>
        /// <param name="rxTimeout"> Custom timeout for the full buffer reception; in the Custom protocol, for each byte of it</param>
        /// <returns>Error code, 0 if the response has been received</returns>
        public int CEFRead(string command, out string commandResponse, int rxTimeout)
        {
            AppLog.LogMessageOnFile(string.Format("CEFRead(command {0})", command));
            StringBuilder responseValue = new StringBuilder();
            // The out value is always set, and it is empty on every error path.
            commandResponse = string.Empty;
            byte[] commQueue = null;
            int result = ErrorCodesEnum.ERROR_CONNECTION;

            try
            {
                if (SerialPortIsOpened)
                {
                    commQueue = _serialPort.ReadData(command, CurrentProtocol, rxTimeout);
                }
                else if (EthernetPortIsOpened)
                {
                    commQueue = _ethPort.ReadData(command, CurrentProtocol, rxTimeout);
                }
                else if (USBPortIsOpened)
                {
                    commQueue = _usbPort.ReadData(command, CurrentProtocol, rxTimeout);
                }
                else
                {
                    commQueue = null;
                    commandResponse = string.Empty;
                    result = ErrorCodesEnum.ERROR_CHANNELNOTINIT;
                    AppLog.LogMessageOnFile(string.Format("CEFRead returned {0} and exit with value {1}", commandResponse,
                                                          result));
                    return result;
                }
            }
            catch(TimeoutException ex)
            {
                commQueue = null;
                // A timeout waiting for the first byte has its own error code. Any other read
                // failure, including a Custom frame with no ETX, is reported as ERROR_CONNECTION.
                commandResponse = string.Empty;
                result = ErrorCodesEnum.ERROR_TIMEOUTRECEPTION;
                AppLog.LogMessageOnFile(ex);
                AppLog.LogMessageOnFile("CEFRead returned TimeoutException");
                return result;
            }
            catch(Exception ex)
            {
                commQueue = null;
                commandResponse = string.Empty;
                result = ErrorCodesEnum.ERROR_CONNECTION;
                AppLog.LogMessageOnFile(ex);
                AppLog.LogMessageOnFile(string.Format("CEFRead returned {0} and exit with value {1}", commandResponse,
                                                          result));
                return result;
            }
            // An empty or null buffer still counts as success and gives an empty response.
            if (commQueue != null && commQueue.Length > 0)
            {
                for (int i = 0; i < commQueue.Length; i++)
                {
                    switch (commQueue[i])
                    {
                        case ProtocolCommand.STX:
                            // Control bytes are replaced by their custom character, or dropped
                            // when it is zero.
                            if (CharSTX != 0)
                            {
                                responseValue.Append(CharSTX);
                            }
                            break;

                        case ProtocolCommand.ETX:
                            if (CharETX != 0)
                            {
                                responseValue.Append(CharETX);
                            }
                            break;

                        case ProtocolCommand.ACK:
                            if (CharACK != 0)
                            {
                                responseValue.Append(CharACK);
                            }
                            break;

                        case ProtocolCommand.NACK:
                            if (CharNACK != 0)
                            {
                                responseValue.Append(CharNACK);
                            }
                            break;

                        default:
                            // Other bytes map one to one onto chars from 0 to 255, with no
                            // decoding by the custom encoding.
                            responseValue.Append(Convert.ToChar(commQueue[i]));
                            break;
                    }
                }
            }
            commandResponse = responseValue.ToString();
            result = ErrorCodesEnum.NO_ERROR;
            AppLog.LogMessageOnFile(string.Format("CEFRead returned {0} and exit with value {1}", commandResponse,
                                                  result));
            return result;
        }

        /// <summary>
        /// Creates only the port objects that are missing, so calling it again keeps any link that
        /// is already open.
        /// </summary>
        private void CheckForPortInstance()
        {
            if (_serialPort == null)
            {
                _serialPort = new ComSerial();
            }
            if (_ethPort == null)
            {
                _ethPort = new ComEthernet();
            }
            if (_usbPort == null)
            {
                _usbPort = new ComUSB();
            }
        }

        private void OpenBaseOperation()
        {
            AppLog.LogMessageOnFile(string.Format("Open base operation: " +
                                              "Encoding -> {0})", EncodingType.ToString()));
            CustomEncoding.InitializeCustomEncoding(EncodingType);
            AppLog.LogMessageOnFile("Open base operation: Encoding done");
        }
    }
}
