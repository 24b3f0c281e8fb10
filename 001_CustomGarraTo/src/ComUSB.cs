/*
 * Finds USB printers through Linux sysfs, opens one by its serial number through libc, and moves
 * bytes over the non-blocking file descriptor. CountDevice fills printerList. OpenDevice rescans
 * the devices before it opens one, so a printer that was unplugged and plugged back in is found
 * again. WriteDataBlock throws away any input not yet read and then sends the message, so the next
 * ReadData sees only the reply. BytesToRead copies what the device has sent into the shared
 * received queue, and ReadData takes the reply from that queue byte by byte. The fd and the queue
 * are the only state, and CloseConnection resets both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Custom.GarraTo.Enums;
using Custom.GarraTo.Log;
using Custom.GarraTo.PrinterCodePages;
using Custom.GarraTo.ProtocolCommands;

namespace Custom.GarraTo
{
    /// <summary>
    /// USB printer link. Lists the printer-class devices the OS shows (on Linux /dev/usb/lpN, with
    /// vendor, product and serial number from /sys/class/usbmisc/lpN/device/..; none elsewhere),
    /// opens one by its serial number and carries the same frames as ComSerial.
    /// </summary>
    internal class ComUSB
    {
        /// <summary>
        /// Floor in milliseconds for a known command's wait in ReadData: a table Timeout of 3 gives
        /// 3000 ms, which is raised to 8000 ms. An rxTimeout above 0 replaces the floor.
        /// </summary>
        private const int MINIMUM_TIMEOUT = 8000;
        private const string SYSFS_CLASS = "/sys/class/usbmisc";
        private const string DEV_FOLDER = "/dev/usb";
        /// <summary>
        /// Linux open() flag values. With O_NONBLOCK a read that finds no data returns at once
        /// instead of waiting, which lets BytesToRead finish its drain loop.
        /// </summary>
        private const int O_RDWR = 2;
        private const int O_NONBLOCK = 0x800;

        /// <summary>
        /// SetLastError keeps errno, so Marshal.GetLastWin32Error can report it after a failed open
        /// or write.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int open(string pathname, int flags);
        [DllImport("libc", SetLastError = true)]
        private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        /// <summary>
        /// realpath writes a NUL-terminated path into resolved and returns a null pointer when it
        /// fails.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr realpath(string path, byte[] resolved);

        /// <summary>
        /// -1 means closed; IsOpened and the drain loop in BytesToRead both test for a negative
        /// value.
        /// </summary>
        private int fd = -1;
        /// <summary>
        /// Bytes received from the device that ReadData has not used yet; the queue is cleared on
        /// close and before each write.
        /// </summary>
        private readonly Queue<byte> received = new Queue<byte>();

        /// <summary>
        /// Devices found by the last CountDevice.
        /// </summary>
        internal List<USBDevice> printerList;

        internal ComUSB()
        {
        }

        internal bool IsOpened
        {
            get { return fd >= 0; }
        }

        /// <summary>
        /// Rescans the printer-class devices and returns how many there are.
        /// </summary>
        internal int CountDevice()
        {
            // printerList is assigned after the catch, so a scan that throws still keeps the
            // devices found before the error.
            List<USBDevice> list = new List<USBDevice>();
            try
            {
                // On any other OS, or when the sysfs folder is missing, the list stays empty and
                // the count is 0.
                if (OperatingSystem.IsLinux() && Directory.Exists(SYSFS_CLASS))
                {
                    string[] entries = Directory.GetFileSystemEntries(SYSFS_CLASS, "lp*");
                    // Ordinal order is by character code, so lp10 sorts before lp2.
                    Array.Sort(entries, StringComparer.Ordinal);
                    foreach (string entry in entries)
                    {
                        string name = Path.GetFileName(entry);
                        // The sysfs attributes are read from the folder above the target of the
                        // device link.
                        string usbDevice = RealPath(Path.Combine(entry, "device", ".."));
                        USBDevice device = new USBDevice();
                        device.VID = ReadAttribute(usbDevice, "idVendor");
                        device.PID = ReadAttribute(usbDevice, "idProduct");
                        // ReadAttribute returns an empty string when the attribute file is
                        // missing.
                        device.SerialNumber = ReadAttribute(usbDevice, "serial");
                        device.ADDRESS_NUMBER = ReadAttribute(usbDevice, "devnum");
                        // The /dev/usb/lpN node that OpenDevice opens.
                        device.SYMBOLIC_NAME = Path.Combine(DEV_FOLDER, name);
                        list.Add(device);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller gets the partial count.
                AppLog.LogMessageOnFile(ex);
            }
            printerList = list;
            return list.Count;
        }

        /// <summary>
        /// The path with its links followed, as the kernel does: "lpN/device/.." is the folder above
        /// the device link's target (.NET would drop "device/.." before following it).
        /// </summary>
        private static string RealPath(string path)
        {
            // 4096-byte buffer; the path is decoded up to the first NUL byte.
            byte[] resolved = new byte[4096];
            if (realpath(path, resolved) == IntPtr.Zero)
                return path;
            return Encoding.UTF8.GetString(resolved, 0, Array.IndexOf(resolved, (byte)0));
        }

        private static string ReadAttribute(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            // Trim removes the newline at the end of a sysfs value.
            return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
        }

        /// <summary>
        /// Opens the device whose serial number is the label; 0 when opened.
        /// </summary>
        internal int OpenDevice(string label)
        {
            // Any open device is closed and the list is rescanned, so the lpN node name is
            // current.
            CloseConnection();
            CountDevice();
            foreach (USBDevice device in printerList)
            {
                // Exact, case-sensitive match; the first device in sorted order wins.
                if (device.SerialNumber == label)
                {
                    try
                    {
                        // The catch handles a failure of the call itself, such as libc not being
                        // found; fd then stays at the -1 set by CloseConnection.
                        fd = open(device.SYMBOLIC_NAME, O_RDWR | O_NONBLOCK);
                    }
                    catch (Exception ex)
                    {
                        AppLog.LogMessageOnFile(ex);
                    }
                    if (fd >= 0)
                        return ErrorCodesEnum.NO_ERROR;
                    AppLog.LogMessageOnFile(string.Format("USB open of {0} failed, errno {1}", device.SYMBOLIC_NAME, Marshal.GetLastWin32Error()));
                    return ErrorCodesEnum.ERROR_CONNECTION;
                }
            }
            // No device has that serial number.
            return ErrorCodesEnum.ERROR_CONNECTION;
        }

        internal bool CloseConnection()
        {
            if (fd >= 0)
            {
                close(fd);
                fd = -1;
            }
            received.Clear();
            // Returns true even when nothing was open.
            return true;
        }

        internal bool WriteData(byte[] msg)
        {
            return WriteDataBlock(msg, false);
        }

        internal bool WriteDataBlock(byte[] msg, bool block)
        {
            bool isWritten = false;
            try
            {
                // Stale input is read in and discarded, so the reply that ReadData collects
                // belongs to this message.
                BytesToRead();
                received.Clear();
                if (block) System.Threading.Thread.Sleep(10);
                int done = 0;
                DateTime timeStart = DateTime.Now;
                while (done < msg.Length)
                {
                    // write always starts at index 0 of the array it gets, so after a partial
                    // write the remaining bytes are copied into a new array.
                    byte[] part = new byte[msg.Length - done];
                    Array.Copy(msg, done, part, 0, part.Length);
                    // A busy non-blocking device can return 0 or -1. Failures are retried every 10
                    // ms until 500 ms after the message started, because timeStart is not reset
                    // when bytes go through. After that an IOException is logged and false is
                    // returned.
                    long n = (long)write(fd, part, (IntPtr)part.Length);
                    if (n > 0)
                        done += (int)n;
                    else if (DateTime.Now.Subtract(timeStart).TotalMilliseconds < 500)
                        System.Threading.Thread.Sleep(10);
                    else
                        throw new IOException(string.Format("USB write failed, errno {0}", Marshal.GetLastWin32Error()));
                }
                // Set only after every byte has been accepted.
                isWritten = true;
            }
            catch (Exception ex)
            {
                AppLog.LogMessageOnFile(ex);
            }
            return isWritten;
        }

        /// <summary>
        /// Moves what the device has sent into the queue and returns the queue's length.
        /// </summary>
        private int BytesToRead()
        {
            // Reads in 512-byte chunks until read returns 0 or -1, so the method never waits for
            // data.
            byte[] buffer = new byte[512];
            long n;
            while (fd >= 0 && (n = (long)read(fd, buffer, (IntPtr)buffer.Length)) > 0)
            {
                for (int i = 0; i < n; i++)
                    received.Enqueue(buffer[i]);
            }
            return received.Count;
        }

        private int ReadByte()
        {
            // Dequeue throws on an empty queue; every caller checks BytesToRead first.
            return received.Dequeue();
        }

        /// <summary>
        /// Reads the reply with the rules of ComSerial.ReadData.
        /// </summary>
        internal byte[] ReadData(String command, ProtocolTypeEnum prot, int rxTimeout)
        {
            bool ackRcv = false;
            int TIMEOUT = MINIMUM_TIMEOUT;
            List<byte> buffRead = new List<byte>();
            // Returns null for a command that is not in the table, which leaves the 8000 ms wait
            // and no early end.
            var protCommand = ProtocolCommandList.GetPotocolCommand(command);
            bool isInfinite = false;
            if (protCommand != null)
            {
                // The table's Timeout is in seconds.
                TIMEOUT = Math.Max(MINIMUM_TIMEOUT, protCommand.Timeout * 1000);
                isInfinite = protCommand.ResponseOnTimeout;
            }
            // The override can go below the floor: an rxTimeout of 2000 gives a 2000 ms wait.
            if (rxTimeout > 0) TIMEOUT = rxTimeout;

            DateTime timeStart = DateTime.Now;
            // Polls every 10 ms. If no first byte arrives within TIMEOUT, a TimeoutException is
            // thrown and reaches the caller.
            while (BytesToRead() == 0 && DateTime.Now.Subtract(timeStart).TotalMilliseconds < TIMEOUT)
            {
                System.Threading.Thread.Sleep(10);
            }
            if (BytesToRead() > 0)
            {
                int thisByte = CustomEncoding.GetIntFromByte(ReadByte());
                buffRead.Add(Convert.ToByte(thisByte));
                // Whether the first byte is ACK decides how many bytes the Standard and Cashlogy
                // branch waits for.
                if (thisByte == (int)RXPROTOCOLCODES.ACK)
                    ackRcv = true;
            }
            else
            {
                throw new TimeoutException(String.Format("USB ReadData failed for command {0}", command));
            }

            // The timer restarts for the body of the reply.
            timeStart = DateTime.Now;
            if (prot == ProtocolTypeEnum.Custom)
            {
                // Custom replies are read until ETX, which is kept in the result. The timer resets
                // after each byte, so TIMEOUT limits the gap between bytes; a longer gap throws.
                bool protocolFinised = false;
                while (!protocolFinised)
                {
                    while (BytesToRead() == 0 && DateTime.Now.Subtract(timeStart).TotalMilliseconds < TIMEOUT)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                    if (BytesToRead() != 0)
                    {
                        int thisByte = CustomEncoding.GetIntFromByte(ReadByte());
                        buffRead.Add(Convert.ToByte(thisByte));
                        timeStart = DateTime.Now;
                        if (thisByte == (int)RXPROTOCOLCODES.ETX)
                            protocolFinised = true;
                    }
                    else
                        break;
                }
                if (!protocolFinised)
                    throw new Exception("Error reading port");
            }
            else if (prot == ProtocolTypeEnum.Standard || prot == ProtocolTypeEnum.Cashlogy)
            {
                // Counts empty polls in a row; it goes back to 0 when a byte arrives.
                int byteRead = 0;
                int nread = 0;
                // After ACK, the table's ResponseLength bytes; without ACK, at most 5 more.
                int expected = ackRcv ? (protCommand != null ? protCommand.ResponseLength : 0) : 5;
                // Here the timer is not reset for each byte, so TIMEOUT limits the whole body.
                while (byteRead < expected && DateTime.Now.Subtract(timeStart).TotalMilliseconds < TIMEOUT)
                {
                    if (BytesToRead() != 0)
                    {
                        nread = 0;
                        buffRead.Add(Convert.ToByte(CustomEncoding.GetIntFromByte(ReadByte())));
                        byteRead++;
                    }
                    else
                    {
                        // With ResponseOnTimeout, the 11th empty poll in a row ends the read,
                        // about 200 ms after the last byte.
                        if (isInfinite)
                        {
                            nread++;
                            System.Threading.Thread.Sleep(10);
                            if (nread > 10) break;
                        }
                        System.Threading.Thread.Sleep(10);
                    }
                }
                // Example with ResponseLength 10: ACK followed by 8 bytes gives 9 < 11, which
                // throws unless ResponseOnTimeout is set.
                if (ackRcv && protCommand != null && buffRead.Count < protCommand.ResponseLength + 1 && !protCommand.ResponseOnTimeout)
                    throw new Exception("Error reading port");
            }
            // For any other protocol value only the first byte is returned.
            return buffRead.ToArray();
        }
    }
}
