// Stand-in for the printer device (the RT fiscal printer), for runs and tests off the real device.
// It listens on 127.0.0.1, reads each STX..ETX frame the link library sends and answers ACK plus a
// frame of the same shape: STX, the request's counter, '0', the 4-character command, the reply
// data, the checksum, ETX. It keeps what it is told in memory and has no rules of its own.
//
// Adding command handlers: write a file Printer.Xxx.cs (no other file changes) holding
//
//     partial class Printer
//     {
//         void RegisterXxx()
//         {
//             Handlers["1234"] = message => "...";      // message: code + parameters as sent;
//                                                        // returns the reply data ("ERR12" for an error)
//             RawHandlers["7406"] = (message, data) => { ... };  // the nnnn raw bytes after a 7406nnnn frame
//         }
//     }
//
// The constructor calls every parameterless method whose name starts with "Register". A command
// with no handler is answered with empty data; raw data with no handler is kept in RawData.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace PrinterStandIn
{
    partial class Printer
    {
        const byte STX = 0x02, ETX = 0x03, ACK = 0x06;

        /// <summary>Reply data by 4-character command code.</summary>
        readonly Dictionary<string, Func<string, string>> Handlers = new Dictionary<string, Func<string, string>>();
        /// <summary>Receivers of the raw bytes sent after a frame with this code (7406nnnn).</summary>
        readonly Dictionary<string, Action<string, byte[]>> RawHandlers = new Dictionary<string, Action<string, byte[]>>();
        /// <summary>Raw blocks received with no raw handler, in order.</summary>
        readonly List<byte[]> RawData = new List<byte[]>();
        readonly object stateLock = new object();

        Printer()
        {
            foreach (MethodInfo m in typeof(Printer).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (m.Name.StartsWith("Register") && m.GetParameters().Length == 0)
                    m.Invoke(this, null);
            }
        }

        static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("RT_PRINTER_PORT");
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(port));
            listener.Start();
            Console.WriteLine("Printer stand-in listening on 127.0.0.1:" + port);
            Printer printer = new Printer();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => printer.Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>Answers the frames of one connection until it closes.</summary>
        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    List<byte> frame = null;
                    int b;
                    while ((b = stream.ReadByte()) >= 0)
                    {
                        if (b == STX)
                            frame = new List<byte>();
                        else if (b == ETX && frame != null)
                        {
                            Answer(stream, Encoding.Latin1.GetString(frame.ToArray()));
                            frame = null;
                        }
                        else if (frame != null)
                            frame.Add((byte)b);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("connection ended: " + ex.Message);
                }
            }
        }

        /// <summary>body = counter(2) '0' message checksum(2), between STX and ETX.</summary>
        void Answer(NetworkStream stream, string body)
        {
            if (body.Length < 5)
                return;
            string counter = body.Substring(0, 2);
            string message = body.Substring(3, body.Length - 5);
            string code = message.Length > 4 ? message.Substring(0, 4) : message;
            string data;
            lock (stateLock)
            {
                Func<string, string> handler;
                data = Handlers.TryGetValue(code, out handler) ? handler(message) : "";
            }
            string reply = counter + "0" + code + data;
            int sum = 0;
            foreach (byte c in Encoding.Latin1.GetBytes(reply))
                sum += c;
            reply += (sum % 100).ToString("00");
            List<byte> output = new List<byte> { ACK, STX };
            output.AddRange(Encoding.Latin1.GetBytes(reply));
            output.Add(ETX);
            stream.Write(output.ToArray(), 0, output.Count);

            if (code == "7406" && message.Length >= 8)
            {
                byte[] raw = new byte[int.Parse(message.Substring(4, 4))];
                int read = 0;
                while (read < raw.Length)
                {
                    int n = stream.Read(raw, read, raw.Length - read);
                    if (n <= 0)
                        throw new Exception("raw data cut short");
                    read += n;
                }
                lock (stateLock)
                {
                    Action<string, byte[]> rawHandler;
                    if (RawHandlers.TryGetValue(code, out rawHandler))
                        rawHandler(message, raw);
                    else
                        RawData.Add(raw);
                }
            }
        }
    }
}
