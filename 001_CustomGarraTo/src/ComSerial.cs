/*
 * Wraps one System.IO.Ports.SerialPort for request and reply exchanges with a device over RS232.
 * Line settings live in fields with defaults (19200 baud, 7 data bits, odd parity, one stop bit,
 * RTS on), and OpenPort copies them onto the port each time it runs. WriteData and ReadData open
 * the port when needed. ReadData waits for a first byte, then reads the rest of the reply
 * according to the protocol type and the command's entry in ProtocolCommands.ProtocolCommandList.
 * Open and write failures are logged and reported as false, while ReadData signals failure by
 * throwing; ClosePort raises PortStatusChangedEvent after closing.
 */
using Custom.GarraTo.Enums;
using System;
using System.IO.Ports;
using System.Reflection;

namespace Custom.GarraTo
{
    [Obfuscation(Feature = "preserve-name-binding")]
    internal class ComSerial
    {
        /// <summary>
        /// The single SerialPort instance, created in the constructor and reconfigured in place by
        /// every OpenPort call rather than replaced.
        /// </summary>
        private SerialPort comPort;

        /// <summary>
        /// Floor in milliseconds for ReadData's waits; a command's Timeout, in seconds, can only
        /// raise it: Timeout 5 gives 5000, so 8000 stays, while Timeout 12 gives 12000.
        /// </summary>
        private const int MINIMUM_TIMEOUT = 8000;
        /// <summary>
        /// Applied to the port on every open; a Write that exceeds it throws TimeoutException,
        /// which WriteDataBlock logs and turns into false. ReadData polls against its own TIMEOUT
        /// instead of relying on this value.
        /// </summary>
        private const int READ_TIMEOUT = 500;
        private const int WRITE_TIMEOUT = 500;

        /// <summary>
        /// Event raised when port status changes
        /// </summary>
        public event PortStatusEventHandler PortStatusChangedEvent
        {
            add
            {
                lock (this.portStatusChangedEventLock)
                {
                    this.portStatusChangedEvent += value;
                }
            }
            remove
            {
                lock (this.portStatusChangedEventLock)
                {
                    this.portStatusChangedEvent -= value;
                }
            }
        }
        private PortStatusEventHandler portStatusChangedEvent;

        /// <summary>
        /// The delegate is copied under the lock and invoked outside it, so handlers run without
        /// holding the lock and changes made by other threads after the copy don't affect this
        /// raise.
        /// </summary>
        protected virtual void OnPortStatusChangedEvent(PortStatusEventArgs e)
        {
            PortStatusEventHandler handler;
            lock (this.portStatusChangedEventLock)
            {
                handler = this.portStatusChangedEvent;
            }
            handler?.Invoke(this, e);
        }

        private readonly object portStatusChangedEventLock = new object();

        /// <summary>
        /// Snapshot taken once in the constructor; OpenPort refuses any name not in it, so a port
        /// that appears later is not accepted by this instance.
        /// </summary>
        private System.Collections.Generic.List<string> portNames;

        private int _baudRate = 19200;

        /// <summary>Baud Rate of display for Normal Standard speed = 19200 baud.</summary>
        public int BaudRate
        {
            get { return _baudRate; }
            set { _baudRate = value; }
        }

        private System.IO.Ports.Parity _parity = Parity.Odd;

        /// <summary>Defines how errors are detected when a data</summary>
        public Parity Parity
        {
            get { return _parity; }
            set { _parity = value; }
        }

        private StopBits _stopBits = StopBits.One;

        /// <summary>communication endpoint using one stopbit.</summary>
        public StopBits StopBits
        {
            get { return _stopBits; }
            set { _stopBits = value; }
        }

        private int _dataBits = 7;

        /// <summary>Seven data bits per frame (default value) = 7 Bits.</summary>
        public int DataBits
        {
            get { return _dataBits; }
            set { _dataBits = value; }
        }

        private string _portName = string.Empty;

        /// <summary>Rs232 port as serial port</summary>
        public string PortName
        {
            get { return _portName; }
            set { _portName = value; }
        }

        /// <summary>
        /// Left at the enum's default, Handshake.None, until set; DTR likewise starts off, while
        /// RTS starts on.
        /// </summary>
        private Handshake _handshake;

        /// <summary>Control the flow of transmitted and received data using the following flow-control protocols.</summary>
        public Handshake HandshakeProp
        {
            get { return _handshake; }
            set { _handshake = value; }
        }

        private bool _dtr;

        /// <summary>Activate Data Terminal Ready (DTR) when the serial port is opened</summary>
        public bool Dtr
        {
            get { return _dtr; }
            set { _dtr = value; }
        }

        private bool _rts = true;
        /// <summary>Activate Request To Send (RTS) when the serial port is opened</summary>

        public bool Rts
        {
            get { return _rts; }
            set { _rts = value; }
        }

        /// <summary>
        /// Constructor of Class
        /// </summary>
        public ComSerial()
        {
            comPort = new SerialPort();
            // The constructor only creates the port and lists the names; nothing is opened until
            // OpenPort or a read or write runs.
            portNames = new System.Collections.Generic.List<string>(SerialPort.GetPortNames());
        }

        public bool IsOpened
        {
            // The null check guards the property, although the constructor always assigns the
            // port.
            get { return comPort != null && comPort.IsOpen; }
        }

        /// <summary>
        /// Open communication port
        /// </summary>
        internal bool OpenPort(int baudRate, int dataBits, StopBits stopBits, Parity parity, String portName, Handshake handshake, bool dtr, bool rts)
        {
            if (comPort.IsOpen)
                comPort.Close();

            // The values are kept in fields so that later parameterless OpenPort calls, such as
            // those made by WriteDataBlock and ReadData, reuse them.
            _baudRate = baudRate;
            _dataBits = dataBits;
            _stopBits = stopBits;
            _parity = parity;
            _portName = portName;
            _handshake = handshake;
            _dtr = dtr;
            _rts = rts;

            return OpenPort();
        }

        /// <summary>
        /// Open communication port
        /// </summary>
        internal bool OpenPort()
        {
            bool isOpened = false;

            try
            {
                // An open SerialPort rejects changes such as a new PortName with
                // InvalidOperationException, so it is closed before the settings are applied.
                if(comPort.IsOpen)
                    comPort.Close();

                comPort.BaudRate = _baudRate;
                comPort.DataBits = _dataBits;
                comPort.StopBits = _stopBits;
                comPort.Parity = _parity;
                comPort.PortName = _portName;
                comPort.Handshake = _handshake;
                comPort.DtrEnable = _dtr;
                comPort.RtsEnable = _rts;

                comPort.ReadTimeout = READ_TIMEOUT;
                comPort.WriteTimeout = WRITE_TIMEOUT;

                // The check comes after the settings are copied but before Open; a name missing
                // from the constructor's list returns false without logging anything.
                if (string.IsNullOrEmpty(comPort.PortName) ||
                    !portNames.Contains(comPort.PortName))
                    return false;

                // Open may throw, for example UnauthorizedAccessException when the port is in use
                // or IOException when it can't be reached; each is logged below and the method
                // returns false.
                comPort.Open();

                isOpened = true;
            }
            catch (System.InvalidOperationException ex)
            {
                Log.AppLog.LogMessageOnFile(ex);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // This clause must stay ahead of the ArgumentException clause, because C# rejects
                // a catch for a derived type placed after one for its base.
                Log.AppLog.LogMessageOnFile(ex);
            }
            catch (ArgumentException ex)
            {
                Log.AppLog.LogMessageOnFile(ex);
            }
            catch (System.IO.IOException ex)
            {
                Log.AppLog.LogMessageOnFile(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.AppLog.LogMessageOnFile(ex);
            }
            catch (Exception ex)
            {
                Log.AppLog.LogMessageOnFile(ex);
            }

            return isOpened;
        }

        /// <summary>
        /// Close port after using it
        /// </summary>
        internal bool ClosePort()
        {
            bool isClosed = false;

            try
            {
                if (comPort.IsOpen)
                    comPort.Close();

                isClosed = true;
                // Raised even when the port was already closed; if Close throws, no event is
                // raised and false is returned.
                OnPortStatusChangedEvent(new PortStatusEventArgs(PortStatusEventArgs.StatusType.Closed));
            }
            catch (Exception ex)
            {
                Log.AppLog.LogMessageOnFile(ex);
            }

            return isClosed;
        }

        /// <summary>
        /// Insert data to RS232 port
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        internal bool WriteData(string msg)
        {            
            // The text is turned into bytes by PrinterCodePages.CustomEncoding, not by a .NET
            // Encoding, before being sent unchanged.
            return WriteData(PrinterCodePages.CustomEncoding.GetBytesFromString(msg));
        }

        /// <summary>
        /// Insert bytes to RS232 port
        /// </summary>
        /// <param name="msg">byte array</param>
        /// <returns></returns>
        internal bool WriteData(byte[] msg)
        {
            return WriteDataBlock(msg, false);
        }

        /// <summary>
        /// When block is true, a 10 ms pause is added between discarding pending input and writing.
        /// </summary>
        internal bool WriteDataBlock(byte[] msg, bool block)
        {
            bool isWritten = false;

            // The result of OpenPort is not checked; if opening fails, Write on the closed port
            // throws InvalidOperationException, which is logged and returns false.
            if (!comPort.IsOpen)
                OpenPort();

            try
            {                
                // Discards any unread input so that a following ReadData sees only the reply to
                // this write.
                comPort.ReadExisting();

                if (block) System.Threading.Thread.Sleep(10);

                comPort.Write(msg, 0, msg.Length);
                isWritten = true;
            }
            catch (System.InvalidOperationException ex)
            {
                Log.AppLog.LogMessageOnFile(ex);
            }
            catch (ArgumentNullException ex)
            {
                Log.AppLog.LogMessageOnFile(ex);
            }
            catch (TimeoutException ex)
            {
                Log.AppLog.LogMessageOnFile(ex);
            }
            catch (Exception ex)
            {
                Log.AppLog.LogMessageOnFile(ex);
            }

            return isWritten;
        }       


        /// <summary>
        /// it reads port with the given protocol
        /// </summary>
        /// <returns></returns>
        internal byte[] ReadData(String command, ProtocolTypeEnum prot)
        {
            // -1 is not positive, so the timeout comes from the command entry or from
            // MINIMUM_TIMEOUT.
            return ReadData(command, prot, -1);
        }

        /// <summary>
        /// return bytes response for rs232
        /// </summary>
        /// <param name="command"></param>
        /// <param name="prot"></param>
        /// <param name="rxTimeout"> val in milliseconds</param>
        /// <returns></returns>
        internal byte[] ReadData(String command, ProtocolTypeEnum prot, int rxTimeout)
        {
            // Opens on demand just like WriteDataBlock, without checking the result.
            if (!comPort.IsOpen)
                OpenPort();

            bool ackRcv = false;
            int TIMEOUT = MINIMUM_TIMEOUT;            
            System.Collections.Generic.List<byte> buffRead = new System.Collections.Generic.List<byte>();
            
            // An unknown command yields null, leaving TIMEOUT at 8000 and isInfinite false.
            var protCommand = ProtocolCommands.ProtocolCommandList.GetPotocolCommand(command);
            bool isInfinite = false;
            
            if (protCommand != null)
            {
                TIMEOUT = Math.Max(MINIMUM_TIMEOUT, protCommand.Timeout * 1000);
                isInfinite = protCommand.ResponseOnTimeout;                
            }

            // A positive rxTimeout replaces the value entirely, even below the minimum: 2000 gives
            // a 2000 ms wait.
            if (rxTimeout > 0) TIMEOUT = rxTimeout;

            DateTime timeStart = DateTime.Now;
            
            // Polls every 10 ms until the first byte arrives or TIMEOUT elapses.
            while (comPort.BytesToRead == 0 && DateTime.Now.Subtract(timeStart).TotalMilliseconds < TIMEOUT)
            {
                System.Threading.Thread.Sleep(10);
            }

            if (comPort.BytesToRead > 0)
            {
                // read ack                
                int thisByte = PrinterCodePages.CustomEncoding.GetIntFromByte(comPort.ReadByte());
                // The first byte is always part of the returned array, whether or not it is ACK.
                buffRead.Add(Convert.ToByte(thisByte));

                if (thisByte == (int)PrinterCodePages.RXPROTOCOLCODES.ACK)
                    ackRcv = true;                
            }
            else
            {
                // Nothing arrived at all within TIMEOUT, so the command text is put into the
                // exception.
                throw new System.TimeoutException(String.Format("RS232 ReadData failed for command {0}", command));
            }

            // The clock restarts, so the rest of the reply gets its own full TIMEOUT. That period
            // covers the whole remainder, not each byte, except in Custom framing, where each byte
            // restarts it.
            timeStart = DateTime.Now;

            if (prot == ProtocolTypeEnum.Custom)
            {                
                // Bytes are collected up to and including the ETX byte; any silence longer than
                // TIMEOUT ends the loop without it.
                bool protocolFinised = false;

                while (!protocolFinised)
                {
                    // read the rest of the message until protocolFinised
                    while (comPort.BytesToRead == 0 &&
                        DateTime.Now.Subtract(timeStart).TotalMilliseconds < TIMEOUT)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                    if (comPort.BytesToRead != 0)
                    {
                        int thisByte = PrinterCodePages.CustomEncoding.GetIntFromByte(comPort.ReadByte());
                        buffRead.Add(Convert.ToByte(thisByte));
                        timeStart = DateTime.Now;
                        if (thisByte == (int)PrinterCodePages.RXPROTOCOLCODES.ETX)
                            protocolFinised = true;
                    }
                    else
                        break;
                }

                // Reaching here means the reply stopped before ETX, so the bytes collected so far
                // are discarded with the exception.
                if (!protocolFinised)
                    throw new System.Exception("Error reading port");
            }
            else if (prot == ProtocolTypeEnum.Standard || prot == ProtocolTypeEnum.Cashlogy)
            {
                // read the rest of the message                
                int byteRead = 0;
                // Counts consecutive empty polls; it is reset whenever a byte arrives.
                int nread = 0;

                // After an ACK, up to ResponseLength more bytes are read within TIMEOUT. An ACK
                // for an unknown command reads nothing more, so only the ACK is returned.
                if (ackRcv && protCommand != null)
                {
                    while (byteRead < protCommand.ResponseLength && DateTime.Now.Subtract(timeStart).TotalMilliseconds < TIMEOUT)
                    {
                        if (comPort.BytesToRead != 0)
                        {
                            nread = 0;
                            int thisByte = PrinterCodePages.CustomEncoding.GetIntFromByte(comPort.ReadByte());
                            byteRead++;                            
                            buffRead.Add(Convert.ToByte(thisByte));

                        }
                        else
                        {
                            // For ResponseOnTimeout commands each empty poll waits 20 ms, and
                            // after 11 consecutive empty polls (about 210 ms) the loop stops
                            // early; otherwise it keeps polling every 10 ms until TIMEOUT.
                            if (isInfinite)
                            {
                                nread++;
                                System.Threading.Thread.Sleep(10);
                                if (nread > 10) break;
                            }
                            System.Threading.Thread.Sleep(10);
                        }
                    }      
                    
                    // check for port error
                    if (buffRead.Count < protCommand.ResponseLength + 1 && !protCommand.ResponseOnTimeout)
                        throw new System.Exception("Error reading port");
                }
                else if (!ackRcv)
                {
                    // wait just 5 bytes to flush
                    while (byteRead < 5 && DateTime.Now.Subtract(timeStart).TotalMilliseconds < TIMEOUT)
                    {
                        // Without an ACK, up to 5 further bytes are collected and returned with
                        // the first byte instead of being left in the input buffer; no exception
                        // is thrown in this branch.
                        if (comPort.BytesToRead != 0)
                        {
                            nread = 0;
                            int thisByte = PrinterCodePages.CustomEncoding.GetIntFromByte(comPort.ReadByte());
                            byteRead++;                            
                            buffRead.Add(Convert.ToByte(thisByte));
                        }
                        else
                        {
                            if (isInfinite)
                            {
                                nread++;
                                System.Threading.Thread.Sleep(10);
                                if (nread > 10) break;
                            }
                            System.Threading.Thread.Sleep(10);
                        }
                    }
                }
            }

            // For protocols other than Custom and Standard/Cashlogy, only the first byte is returned.
            return buffRead.ToArray();
        }
    }
}
