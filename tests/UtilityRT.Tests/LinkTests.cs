/*
 * Tests the GarraTo link layer in two ways. One is against the external printer over serial,
 * Ethernet or USB, with addresses read from environment variables. The other is against
 * FakeDevice, an in-process loopback TCP listener that records every byte it receives and can send
 * a scripted reply after each frame. Open chooses the link and whether to use the probing open
 * (CEFOpen*) or the one without (CEF*UnSafe). The tests cover frame bytes, the counter,
 * protocol-specific read lengths, timeouts, and one open link at a time.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Custom.GarraTo;
using Custom.GarraTo.Enums;
using Custom.GarraTo.PrinterCodePages;
using Custom.GarraTo.ProtocolCommands;
using Xunit;

// One printer stand-in, one serial port and a code page shared by every GarraTo: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UtilityRT.Tests
{
    /// <summary>
    /// The link library (001) through GarraTo, against the printer stand-in that
    /// stubs/run-with-standins.sh starts and exposes.
    /// </summary>
    public class LinkTests
    {
        /// <summary>
        /// Throws instead of returning null or empty, so a run started without the script fails
        /// with a message naming the missing variable.
        /// </summary>
        internal static string Env(string name)
        {
            string value = Environment.GetEnvironmentVariable(name);
            if (string.IsNullOrEmpty(value))
                throw new InvalidOperationException(name + " is not set: run the tests through stubs/run-with-standins.sh");
            return value;
        }

        /// <summary>
        /// Any link name other than "serial" and "ethernet" is treated as USB, and that branch
        /// first asserts the RT_USB device is in USBPrinterList. probe selects the opening call
        /// that exchanges a probe frame; per the comment in the test below, that exchange uses
        /// counter 00.
        /// </summary>
        static int Open(GarraTo g, string link, bool probe)
        {
            switch (link)
            {
                case "serial":
                    return probe ? g.CEFOpen(57600, 8, StopBits.One, Parity.None, Env("RT_SERIAL"), Handshake.None, false, false)
                                 : g.CEFOpenUnSafe(57600, 8, StopBits.One, Parity.None, Env("RT_SERIAL"), Handshake.None, false, false);
                case "ethernet":
                    return probe ? g.CEFOpenEth(Env("RT_PRINTER_HOST"), int.Parse(Env("RT_PRINTER_PORT")))
                                 : g.CEFOpenEthUnSafe(Env("RT_PRINTER_HOST"), int.Parse(Env("RT_PRINTER_PORT")));
                default:
                    Assert.Contains(Env("RT_USB"), g.USBPrinterList);
                    return probe ? g.CEFOpenUSB(Env("RT_USB")) : g.CEFOpenUSBUnSafe(Env("RT_USB"));
            }
        }

        [Theory]
        [InlineData("serial")]
        [InlineData("ethernet")]
        [InlineData("usb")]
        public void OpensWritesReadsAndClosesEachLink(string link)
        {
            // With the Custom protocol the read returns the whole frame text: counter, '0', echoed
            // command, data and checksum.
            GarraTo g = new GarraTo { CurrentProtocol = ProtocolTypeEnum.Custom };
            Assert.Equal(ErrorCodesEnum.NO_ERROR, Open(g, link, true));
            Assert.Equal(ErrorCodesEnum.NO_ERROR, g.CEFWrite("1512"));
            string reply;
            Assert.Equal(ErrorCodesEnum.NO_ERROR, g.CEFRead("1512", out reply));
            // counter 01 (the open's probe took 00), '0', the command echoed, data "1", checksum 395 -> 95
            Assert.Equal("0101512" + "1" + "95", reply);
            Assert.Equal(ErrorCodesEnum.NO_ERROR, g.CEFClose());
            // After CEFClose none of the three port flags is set, whichever link was opened.
            Assert.False(g.SerialPortIsOpened || g.EthernetPortIsOpened || g.USBPortIsOpened);
        }

        /// <summary>
        /// The expected strings show how far each protocol reads: CustomDLL stops after the ACK,
        /// Standard takes ACK plus 5 bytes, and Custom reads through the ETX. ACK, STX and ETX are
        /// set to printable characters so the raw reply compares as text.
        /// </summary>
        [Theory]
        [InlineData("ethernet", ProtocolTypeEnum.CustomDLL, "A")]
        [InlineData("ethernet", ProtocolTypeEnum.Custom, "A[000110947]")]
        [InlineData("ethernet", ProtocolTypeEnum.Standard, "A[0001")]
        [InlineData("serial", ProtocolTypeEnum.CustomDLL, "A")]
        [InlineData("serial", ProtocolTypeEnum.Standard, "A[0001")]
        [InlineData("usb", ProtocolTypeEnum.CustomDLL, "A")]
        [InlineData("usb", ProtocolTypeEnum.Standard, "A[0001")]
        public void ReadTakesWhatTheProtocolSays(string link, ProtocolTypeEnum protocol, string expected)
        {
            // 1109 is in the command table with a 5-byte reply: Standard and Cashlogy take ACK + 5 bytes
            GarraTo g = new GarraTo { CurrentProtocol = protocol, CharACK = 'A', CharSTX = '[', CharETX = ']' };
            Assert.Equal(ErrorCodesEnum.NO_ERROR, Open(g, link, false));
            g.CEFWrite("1109");
            string reply;
            int result = g.CEFRead("1109", out reply);
            g.CEFClose();
            Assert.Equal(ErrorCodesEnum.NO_ERROR, result);
            Assert.Equal(expected, reply);
        }

        [Fact]
        public void FrameHoldsCounterZeroMessageAndChecksumInTheChosenCodePage()
        {
            // A null script means the device only records and never answers.
            using (FakeDevice device = new FakeDevice(null))
            {
                GarraTo g = new GarraTo { EncodingType = EncodingTypeEnum.CP1252 };
                Assert.Equal(ErrorCodesEnum.NO_ERROR, g.CEFOpenEthUnSafe("127.0.0.1", device.Port));
                // The euro sign is one character but must leave as the single byte 0x80 because
                // EncodingType is CP1252; the frame is 12 bytes, STX to ETX.
                g.CEFWrite("1512\u20ac");
                // 3 * '0' (144) + "1512" (201) + euro sign, 0x80 in CP1252 (128) = 473 -> "73"
                Assert.Equal(new byte[] { 2, 0x30, 0x30, 0x30, 0x31, 0x35, 0x31, 0x32, 0x80, 0x37, 0x33, 3 }, device.Wait(12));
                g.CEFClose();
            }
        }

        [Fact]
        public void CounterWrapsFrom99To00()
        {
            using (FakeDevice device = new FakeDevice(null))
            {
                GarraTo g = new GarraTo();
                g.CEFOpenEthUnSafe("127.0.0.1", device.Port);
                // Each frame here is 11 bytes: STX, 2-digit counter, '0', "1512", 2-digit
                // checksum, ETX. Frame i's counter therefore sits at offset i * 11 + 1, so frame
                // 99 shows "99" and frame 100 has wrapped to "00".
                for (int i = 0; i < 101; i++)
                    g.CEFWrite("1512");
                byte[] sent = device.Wait(101 * 11);
                g.CEFClose();
                Assert.Equal("99", Encoding.ASCII.GetString(sent, 99 * 11 + 1, 2));
                Assert.Equal("00", Encoding.ASCII.GetString(sent, 100 * 11 + 1, 2));
            }
        }

        [Fact]
        public void OnlyOneKindOfLinkIsOpen()
        {
            GarraTo g = new GarraTo();
            Assert.Equal(ErrorCodesEnum.NO_ERROR, Open(g, "ethernet", false));
            // With Ethernet open, opening serial or USB fails with ERROR_OPENETH_ALREADYOPENECLOSE
            // and leaves the Ethernet link open.
            Assert.Equal(ErrorCodesEnum.ERROR_OPENETH_ALREADYOPENECLOSE, Open(g, "serial", true));
            Assert.Equal(ErrorCodesEnum.ERROR_OPENETH_ALREADYOPENECLOSE, Open(g, "usb", true));
            Assert.True(g.EthernetPortIsOpened);
            g.CEFClose();
        }

        [Fact]
        public void ReadWithNoLinkOpenIsRefused()
        {
            string reply;
            // Even when refused, the out parameter is set to "".
            Assert.Equal(ErrorCodesEnum.ERROR_CHANNELNOTINIT, new GarraTo().CEFRead("1109", out reply));
            Assert.Equal("", reply);
        }

        /// <summary>
        /// With no script the device never answers and the read ends in ERROR_TIMEOUTRECEPTION.
        /// When only the ACK byte (6) arrives and nothing more, it ends in ERROR_CONNECTION
        /// instead. Both cases use a 2000 ms timeout and leave reply empty.
        /// </summary>
        [Theory]
        [InlineData(false, ErrorCodesEnum.ERROR_TIMEOUTRECEPTION)]
        [InlineData(true, ErrorCodesEnum.ERROR_CONNECTION)]
        public void ReplyThatNeverComesOrNeverEnds(bool ackOnly, int expected)
        {
            // The cast is needed because the conditional operator cannot type a lambda against
            // null on its own.
            using (FakeDevice device = new FakeDevice(ackOnly ? s => s.WriteByte(6) : (Action<NetworkStream>)null))
            {
                GarraTo g = new GarraTo { CurrentProtocol = ProtocolTypeEnum.Custom };
                g.CEFOpenEthUnSafe("127.0.0.1", device.Port);
                g.CEFWrite("1109");
                string reply;
                Assert.Equal(expected, g.CEFRead("1109", out reply, 2000));
                Assert.Equal("", reply);
                g.CEFClose();
            }
        }

        [Fact]
        public void ReplyWithPausesIsReadWhole()
        {
            // 1002 answers on timeout: the read stops after ~110 ms of silence, counted per pause
            Action<NetworkStream> reply = s =>
            {
                s.WriteByte(6);
                for (int i = 0; i < 6; i++)
                {
                    // Each 40 ms pause is shorter than the silence limit, so all six 6-byte
                    // chunks, 36 'x' in all, arrive in one read; the ACK byte is not part of the
                    // returned text.
                    Thread.Sleep(40);
                    s.Write(Encoding.ASCII.GetBytes("xxxxxx"), 0, 6);
                }
            };
            using (FakeDevice device = new FakeDevice(reply))
            {
                GarraTo g = new GarraTo { CurrentProtocol = ProtocolTypeEnum.Cashlogy };
                g.CEFOpenEthUnSafe("127.0.0.1", device.Port);
                g.CEFWrite("1002");
                string text;
                Assert.Equal(ErrorCodesEnum.NO_ERROR, g.CEFRead("1002", out text));
                g.CEFClose();
                Assert.Equal(new string('x', 36), text);
            }
        }

        [Fact]
        public void CustomReplyStreamingPastTheTimeoutIsReadWhole()
        {
            // a byte every 10 ms for about 1 s, against a 300 ms timeout
            Action<NetworkStream> reply = s =>
            {
                // ACK, then 100 'x' bytes, then ETX (3). The text returned is just the 100 'x',
                // although sending them outlasts the 300 ms timeout.
                s.WriteByte(6);
                for (int i = 0; i < 100; i++)
                {
                    Thread.Sleep(10);
                    s.WriteByte((byte)'x');
                }
                s.WriteByte(3);
            };
            using (FakeDevice device = new FakeDevice(reply))
            {
                GarraTo g = new GarraTo { CurrentProtocol = ProtocolTypeEnum.Custom };
                g.CEFOpenEthUnSafe("127.0.0.1", device.Port);
                g.CEFWrite("1512");
                string text;
                Assert.Equal(ErrorCodesEnum.NO_ERROR, g.CEFRead("1512", out text, 300));
                g.CEFClose();
                Assert.Equal(new string('x', 100), text);
            }
        }

        [Fact]
        public void OpeningAgainClosesTheEarlierConnection()
        {
            // Port 0 lets the system pick a free port, read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            GarraTo g = new GarraTo();
            g.CEFOpenEthUnSafe("127.0.0.1", port);
            using (TcpClient first = listener.AcceptTcpClient())
            {
                // The second open must close the first socket, so the accepted client reads -1
                // (end of stream) within its 2 s timeout instead of timing out.
                Assert.Equal(ErrorCodesEnum.NO_ERROR, g.CEFOpenEthUnSafe("127.0.0.1", port));
                first.ReceiveTimeout = 2000;
                Assert.Equal(-1, first.GetStream().ReadByte());
            }
            g.CEFClose();
            listener.Stop();
        }

        [Fact]
        public void CommandFileLineWithAnotherWordForTheFlagIsTakenWithoutIt()
        {
            // the parser of the Command.cfg lines, which the static constructor runs once per process
            MethodInfo build = typeof(ProtocolCommandList).GetMethod("BuildPotocolCommand", BindingFlags.NonPublic | BindingFlags.Static);
            // The line is command, response length, flag word and one more field. "yes" is not
            // taken as the flag, so ResponseOnTimeout stays false while the other fields are still
            // parsed.
            ProtocolCommand pc = (ProtocolCommand)build.Invoke(null, new object[] { "1002 36 yes 7" });
            Assert.Equal("1002", pc.Command);
            Assert.Equal(36, pc.ResponseLength);
            Assert.False(pc.ResponseOnTimeout);
        }

        /// <summary>
        /// The test's own device on 127.0.0.1 for byte checks and silences: keeps every byte it
        /// receives and runs the script (if any) after each frame's ETX.
        /// </summary>
        sealed class FakeDevice : IDisposable
        {
            /// <summary>
            /// Port 0 again; the chosen port is read through Port.
            /// </summary>
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// Filled by the reader thread and read by Wait, so every access locks it.
            /// </summary>
            readonly List<byte> received = new List<byte>();

            internal int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

            /// <summary>
            /// Accepts a single client and reads it one byte at a time. After each ETX byte (3) it
            /// hands the stream to onFrame, which writes its reply before reading resumes.
            /// Exceptions, including the one Stop causes in a pending accept, are swallowed, and
            /// the background thread does not keep the process alive.
            /// </summary>
            internal FakeDevice(Action<NetworkStream> onFrame)
            {
                listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        {
                            NetworkStream stream = client.GetStream();
                            int b;
                            while ((b = stream.ReadByte()) >= 0)
                            {
                                lock (received) received.Add((byte)b);
                                if (b == 3 && onFrame != null) onFrame(stream);
                            }
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Polls every 10 ms up to 500 times, about 5 s. It returns a copy once count bytes are
            /// in, or whatever arrived by the deadline, so the caller's assertion shows the short
            /// data.
            /// </summary>
            internal byte[] Wait(int count)
            {
                for (int i = 0; i < 500; i++)
                {
                    lock (received) if (received.Count >= count) return received.ToArray();
                    Thread.Sleep(10);
                }
                lock (received) return received.ToArray();
            }

            /// <summary>
            /// Only the listener is stopped; the accepted client is closed by the thread's using
            /// block when its stream ends.
            /// </summary>
            public void Dispose() { listener.Stop(); }
        }
    }
}
