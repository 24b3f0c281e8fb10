using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System;
using Custom.GarraTo.Enums;
using Custom.GarraTo.Log;
using Custom.GarraTo.PrinterCodePages;
using Custom.GarraTo.ProtocolCommands;
using System.Collections.Generic;
using System.Reflection;

namespace Custom.GarraTo
{
    /// <summary>
    /// Wraps a TcpClient for the Ethernet adapter and reports open and close through
    /// PortStatusChangedEvent.
    /// </summary>
    [Obfuscation(Feature = "preserve-name-binding")]
    internal class ComEthernet
    {
        private const int MINIMUM_TIMEOUT = 8000;
        /// <summary>
        /// Default TCP port, used when Port is not set.
        /// </summary>
        private int _port = 9100;
        private string _ipAdress = string.Empty;
        private TcpClient clientSocket;
        private NetworkStream netStream;
        /// <summary>
        /// True if Ethernet port is open
        /// </summary>
        public bool Connected
        {
            // Reflects the socket state as of its last operation, so a peer that has gone away may
            // still show as connected.
            get { return ((clientSocket != null) && (clientSocket.Connected)); }
        }
        /// <summary>
        /// Ethernet port number
        /// </summary>
        internal int Port
        {
            get { return _port; }
            set { _port = value; }
        }
        /// <summary>
        /// Ethernet IP Address
        /// </summary>
        internal string Adress
        {
            get { return _ipAdress; }
            set { _ipAdress = value; }
        }
        /// <summary>
        /// Ethernet Constructor with parameters
        /// </summary>
        /// <param name="adress"></param>
        /// <param name="port"></param>
        internal ComEthernet(string adress, int port)
            : this()
        {
            _port = port;
            _ipAdress = adress;
        }

        /// <summary>
        /// Guards only subscribing, unsubscribing and taking a snapshot of the delegate. Handlers
        /// run outside the lock.
        /// </summary>
        private readonly object portStatusChangedEventLock = new object();
        /// <summary>
        /// Notify port status
        /// </summary>
        internal event PortStatusEventHandler PortStatusChangedEvent
        {
            add
            {
                lock (portStatusChangedEventLock)
                {
                    portStatusChangedEvent += value;
                }
            }
            remove
            {
                lock (portStatusChangedEventLock)
                {
                    portStatusChangedEvent -= value;
                }
            }
        }

        private PortStatusEventHandler portStatusChangedEvent;
        /// <summary>
        /// Port status event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPortStatusChangedEvent(PortStatusEventArgs e)
        {
            PortStatusEventHandler portStatusChangedEvent;
            lock (portStatusChangedEventLock)
            {
                // Takes a snapshot so a handler removed at the same moment cannot make the invoked
                // delegate null.
                portStatusChangedEvent = this.portStatusChangedEvent;
            }
            if (portStatusChangedEvent != null)
            {
                portStatusChangedEvent(this, e);
            }
        }

        /// <summary>
        /// ComEthernet Constructor
        /// </summary>
        internal ComEthernet()
        {
        }

        /// <summary>
        /// Connect to printer
        /// </summary>
        /// <returns> Return true after connect successfully</returns>
        internal bool Connect()
        {
            bool isOpen = false;
            // A new client is made on every attempt; the earlier one is closed first.
            if (clientSocket != null)
            {
                clientSocket.Close();
            }
            clientSocket = new TcpClient();
            try
            {
                // Accepts only a literal IP address, not a host name, and a bad one is caught and
                // logged as a failure.
                IPAddress ipAddress = IPAddress.Parse(_ipAdress);
                PingReply reply;
                using (Ping pinger = new Ping())
                {
                    // The TCP connect is tried only when the host answers a ping, so a device that
                    // blocks ICMP can never be opened.
                    reply = pinger.Send(ipAddress);
                }
                if (reply.Status == IPStatus.Success)
                {
                    clientSocket.Connect(ipAddress, _port);
                    netStream = clientSocket.GetStream();
                    isOpen = true;
                    OnPortStatusChangedEvent(new PortStatusEventArgs(PortStatusEventArgs.StatusType.Opened));
                }
            }
            catch (ArgumentNullException ex)
            {
                AppLog.LogMessageOnFile(ex);
            }
            catch (SocketException ex)
            {
                AppLog.LogMessageOnFile(ex);
            }
            catch(Exception ex)
            {
                AppLog.LogMessageOnFile(ex);
            }
            if (!isOpen)
            {
                clientSocket.Close();
            }

            return isOpen;
        }

        /// <summary>
        /// Close connection when we finished.
        /// </summary>
        /// <returns>Return true after connection closed successfully</returns>
        internal bool CloseConnection()
        {
            bool isClosed = false;
            try
            {
                // Closes, reports success and raises Closed even when the socket was already
                // disconnected. Throws and returns false if Connect was never called.
                clientSocket.Close();
                isClosed = true;
                OnPortStatusChangedEvent(new PortStatusEventArgs(PortStatusEventArgs.StatusType.Closed));
            }
            catch (Exception ex)
            {
                AppLog.LogMessageOnFile(ex);
            }
            return isClosed;
        }

        /// <summary>
        /// To write data into ethernet printer with string parameter.
        /// </summary>
        /// <param name="msg">Message which you want to write to ethernet.</param>
        /// <returns>Return true after message has been successully sent to printer.</returns>
        internal bool WriteData(string msg)
        {
            return WriteData(CustomEncoding.GetBytesFromString(msg));
        }

        /// <summary>
        /// To write data into ethernet printer with byte parameter.
        /// </summary>
        /// <param name="msg">Message which you want to write to ethernet.</param>
        /// <returns>Return true after message has been successully sent to printer.</returns>
        internal bool WriteData(byte[] msg)
        {
            return WriteDataBlock(msg,false);
        }

        internal bool WriteDataBlock(byte[] msg, bool block)
        {
            bool isOpen = false;
            try
            {
                // Drops any unread bytes so that stale data is not taken as the reply to this
                // message.
                while (netStream.DataAvailable)
                {
                    netStream.ReadByte();
                }
                if (block)
                {
                    // Blocking mode waits 100 ms after the drain and before sending.
                    System.Threading.Thread.Sleep(100);
                }
                netStream.Write(msg, 0, msg.Length);
                isOpen = true;
            }
            catch (Exception ex)
            {
                AppLog.LogMessageOnFile(ex);
            }
            return isOpen;
        }

        /// <summary>
        /// To read data from ethernet printer.
        /// </summary>
        /// <returns>Return properties after data has been get sucessfully from printer.</returns>
        internal byte[] ReadData(string command, ProtocolTypeEnum prot)
        {
            return ReadData(command, prot, MINIMUM_TIMEOUT);
        }
        /// <summary>
        /// To read data from ethernet printer.
        /// </summary>
        /// <returns>Return properties after data has been get sucessfully from printer.</returns>
        internal byte[] ReadData(string command, ProtocolTypeEnum prot, int rxTimeout)
        {
            bool isAck = false;
            List<byte> returnQueue = new List<byte>();
            // Starts from 8000 ms; a command whose own timeout is longer gets that instead.
            int timeoutMilliseconds = MINIMUM_TIMEOUT;

            ProtocolCommand pc = ProtocolCommandList.GetPotocolCommand(command);
            bool responseOnTimeout = false;
            if (pc!=null)
            {
                timeoutMilliseconds = Math.Max(MINIMUM_TIMEOUT, pc.Timeout * 1000);
                responseOnTimeout = pc.ResponseOnTimeout;
            }
            // A positive caller timeout replaces the value from the command table. Zero or less
            // keeps 8000 ms.
            if (rxTimeout > 0)
            {
                timeoutMilliseconds = rxTimeout;
            }

            // This timeout applies to the wait for the first byte and, below, to the time since
            // the first byte; in the Custom protocol, to the time since the last byte.
            DateTime lastSuccessRead = DateTime.Now;
            //Wait First Character or Timeout
            while (!netStream.DataAvailable && DateTime.Now.Subtract(lastSuccessRead).TotalMilliseconds < timeoutMilliseconds)
            {
                System.Threading.Thread.Sleep(10);
            }
            
            if (netStream.DataAvailable)
            {
                int newChar = CustomEncoding.GetIntFromByte(netStream.ReadByte());                      //read 1 character.
                returnQueue.Add(Convert.ToByte(newChar));
                // A first byte of 0x06 marks an acknowledgement and decides how much is read in
                // the Cashlogy branch.
                if (newChar == (int)RXPROTOCOLCODES.ACK)
                {
                    isAck = true;
                }
            }
            else
            { 
                // Only a missing first byte gives TimeoutException, which CEFRead maps to its own
                // timeout code.
                throw new TimeoutException(string.Format("Ethernet ReadData failed for command {0}", command));
            }

            lastSuccessRead = DateTime.Now;
            // Custom protocol reads until a 0x03 byte, which is kept in the result.
            if (prot == ProtocolTypeEnum.Custom)    //Custom protocol
            {
                bool fullCharsRead = false;     //True when we read until ETX
                while (!fullCharsRead)
                {
                    while (!netStream.DataAvailable && DateTime.Now.Subtract(lastSuccessRead).TotalMilliseconds < timeoutMilliseconds)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                    if (!netStream.DataAvailable)
                    {
                        break;
                    }
                    if (netStream.DataAvailable)
                    {
                        int newChar = CustomEncoding.GetIntFromByte(netStream.ReadByte());      //read 1 character.
                        returnQueue.Add(Convert.ToByte(newChar));
                        lastSuccessRead = DateTime.Now;
                        if (newChar == (int)RXPROTOCOLCODES.ETX)
                        {
                            fullCharsRead = true;
                        }
                    }
                }
                if (!fullCharsRead)
                {
                    // Running out of time before the end byte throws, so a partial frame is never
                    // returned.
                    throw new Exception("Error reading port");
                }
            }
            else if (prot == ProtocolTypeEnum.Standard || prot == ProtocolTypeEnum.Cashlogy)
            {
                // Protocols other than Custom and Standard/Cashlogy return only the first byte.
                int readChars = 0;
                int readTimeouts = 0;
                if (isAck)
                {
                    if (pc != null)
                    {
                        // After an acknowledgement, reads the number of bytes the command table
                        // gives, without the ACK byte. An unknown command returns the ACK byte
                        // alone.
                        while (readChars < pc.ResponseLength && DateTime.Now.Subtract(lastSuccessRead).TotalMilliseconds < timeoutMilliseconds)
                        {
                            if (netStream.DataAvailable)
                            {
                                readTimeouts = 0;
                                int newChar = CustomEncoding.GetIntFromByte(netStream.ReadByte());      //read 1 character.
                                readChars++;
                                returnQueue.Add(Convert.ToByte(newChar));
                            }
                            else
                            {
                                // For commands flagged to answer on timeout, gives up after about
                                // 11 empty polls of 10 ms each, so a short reply ends early
                                // instead of waiting the full timeout.
                                if (responseOnTimeout)
                                {
                                    readTimeouts++;
                                    System.Threading.Thread.Sleep(10);
                                    // back compatibility
                                    if (readTimeouts > 10)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        continue;
                                    }

                                }
                                System.Threading.Thread.Sleep(10);
                            }
                        }
                        // The count includes the ACK byte. A short reply is returned as-is only
                        // for commands flagged to answer on timeout.
                        if (returnQueue.Count < pc.ResponseLength + 1)
                        {
                            if (!pc.ResponseOnTimeout)
                            {
                                throw new Exception("Error reading port");
                            }
                        }
                    }
                }
                else
                {
                    // Without an acknowledgement, reads at most five more bytes and never throws
                    // when fewer arrive.
                    while (readChars < 5 && DateTime.Now.Subtract(lastSuccessRead).TotalMilliseconds < timeoutMilliseconds)
                    {
                        if (netStream.DataAvailable)
                        {
                            // Any byte that arrives resets the count of empty polls.
                            readTimeouts = 0;
                            int newChar = CustomEncoding.GetIntFromByte(netStream.ReadByte());      //read 1 character.
                            readChars++;
                            returnQueue.Add(Convert.ToByte(newChar));
                        }
                        else
                        {
                            if (responseOnTimeout)
                            {
                                readTimeouts++;
                                System.Threading.Thread.Sleep(10);
                                // back compatibility
                                if (readTimeouts > 10)
                                {
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            System.Threading.Thread.Sleep(10);
                        }
                    }
                }
            }
            return (returnQueue.ToArray());
        }
    }
}
