// A plain stand-in for the maker's remote-control server, for runs and tests off the real server.
// It listens on http://127.0.0.1:PORT/ (PORT = first argument or RT_MAKER_PORT), keeps in memory what
// it is told and answers in the shape the library parses:
//   POST /RemoteControl/UpdateDeviceStatusCustom   device status post -> the actions it holds
//   POST /RemoteControl/Check4FirmwareClass        firmware class check
//   POST /RemoteControl/UpdateActionStatus         an action's outcome (PrintManagerRemoteActionService)
//   GET  /Firmware/NAME                            a held firmware file (.LZS)
//   POST /Census/GetPrinterDateFactory, /Census/CheckPrinter, /Census/UpdatePrinterStatus (census checks)
// Every answer that switches the firmware licence (status post, class check) REFUSES it: code 8001.
// For tests: POST /admin/action holds an action (JSON of its fields; "FirmwareVersion" "v1.v2.v3"
// and "FirmwareSize" make the stand-in produce its .LZS file and DownloadUrl), POST /admin/printer
// holds a printer for the census checks (serialNumber, dateFactory dd/MM/yyyy, fiscalUUID, doIT),
// GET /admin/state gives back all it keeps. A census status update for a fiscal id it does not know
// adds that printer (under its fiscal id). The body of a .LZS file it makes begins with the name and
// release of its header, as a firmware image carries its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace MakerServerStandIn
{
    class MakerServer
    {
        const int LICENCE_REFUSED = 8001;
        const int LZS_HEADER_LENGTH = 72;

        /// <summary>Last status posted by each serial number.</summary>
        readonly JsonObject Statuses = new JsonObject();
        /// <summary>Actions held (each may name the SerialNumber it is for), outcomes included.</summary>
        readonly JsonArray Actions = new JsonArray();
        /// <summary>Printers known to the census checks, by serial number.</summary>
        readonly JsonObject Printers = new JsonObject();
        /// <summary>Firmware class checks received.</summary>
        readonly JsonArray ClassChecks = new JsonArray();
        readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        int nextActionId = 1;

        static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("RT_MAKER_PORT");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Maker server stand-in listening on http://127.0.0.1:" + port + "/");
            MakerServer server = new MakerServer();
            while (true)
                server.Serve(listener.GetContext());
        }

        void Serve(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            int status = 200;
            byte[] body;
            try
            {
                string text;
                using (StreamReader reader = new StreamReader(req.InputStream, Encoding.UTF8))
                    text = reader.ReadToEnd();
                string baseUrl = "http://" + req.Url.Authority + "/";
                if (req.HttpMethod == "GET" && req.Url.AbsolutePath.StartsWith("/Firmware/"))
                {
                    if (!Files.TryGetValue(req.Url.AbsolutePath.Substring(10), out body))
                    {
                        status = 404;
                        body = new byte[0];
                    }
                }
                else
                {
                    JsonNode answer = Answer(req.HttpMethod + " " + req.Url.AbsolutePath, req, text, baseUrl);
                    if (answer == null)
                        status = 404;
                    body = Encoding.UTF8.GetBytes(answer == null ? "no such route" : answer.ToJsonString());
                }
                Console.WriteLine(req.HttpMethod + " " + req.Url.PathAndQuery + " -> " + status);
            }
            catch (Exception ex)
            {
                status = 500;
                body = Encoding.UTF8.GetBytes(ex.Message);
                Console.WriteLine("error: " + ex);
            }
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        JsonNode Answer(string route, HttpListenerRequest req, string text, string baseUrl)
        {
            string serial = req.QueryString["serialNumber"] ?? "";
            string fiscalUuid = req.QueryString["fiscalUUID"] ?? "";
            switch (route)
            {
                case "POST /RemoteControl/UpdateDeviceStatusCustom":
                {
                    JsonObject posted = JsonNode.Parse(text).AsObject();
                    posted["fwVersion"] = req.QueryString["fwVersion"];
                    Statuses[serial] = posted;
                    JsonArray held = new JsonArray();
                    foreach (JsonNode action in Actions)
                    {
                        string forSerial = (string)action["SerialNumber"];
                        if (string.IsNullOrEmpty(forSerial) || forSerial == serial)
                            held.Add(action.DeepClone());
                    }
                    return new JsonObject { ["ErrorCode"] = LICENCE_REFUSED, ["ErrorDescription"] = "Licenza firmware non abilitata",
                        ["RowsUpdateCount"] = 1, ["Actions"] = held };
                }
                case "POST /RemoteControl/Check4FirmwareClass":
                {
                    JsonObject check = new JsonObject { ["Id"] = ClassChecks.Count + 1, ["FiscalUUID"] = serial,
                        ["TargetClass"] = int.TryParse(req.QueryString["fwTargetClass"], out int cls) ? cls : 0,
                        ["LastOperationTimestamp"] = DateTime.UtcNow.ToString("s"), ["LastOperationNote"] = "licence refused" };
                    ClassChecks.Add(check);
                    return new JsonObject { ["ErrorCode"] = LICENCE_REFUSED, ["ErrorDescription"] = "Licenza firmware non abilitata",
                        ["Value"] = check.DeepClone() };
                }
                case "POST /RemoteControl/UpdateActionStatus":
                {
                    JsonObject outcome = JsonNode.Parse(text).AsObject();
                    int rows = 0;
                    foreach (JsonNode action in Actions)
                    {
                        if ((int)action["Id"] == (int)outcome["Id"])
                        {
                            action["StatusId"] = (int)outcome["StatusId"];
                            action["Note"] = (string)outcome["Note"];
                            action["ExecutionTimestamp"] = (string)outcome["ExecutionTimestamp"];
                            rows = 1;
                        }
                    }
                    return new JsonObject { ["ErrorCode"] = 0, ["ErrorDescription"] = "", ["RowsUpdateCount"] = rows };
                }
                case "POST /Census/GetPrinterDateFactory":
                {
                    JsonNode printer = Printers[serial];
                    if (printer == null)
                        return new JsonObject { ["errorCode"] = 404, ["errorDescription"] = "Stampante sconosciuta: " + serial };
                    return new JsonObject { ["errorCode"] = 0, ["errorDescription"] = "",
                        ["Data"] = new JsonObject { ["serialNumber"] = serial, ["dateFactory"] = (string)printer["dateFactory"] } };
                }
                case "POST /Census/CheckPrinter":
                case "POST /Census/UpdatePrinterStatus":
                {
                    // a census status update for a printer not known yet: kept under its fiscal id
                    if (route.EndsWith("UpdatePrinterStatus") && !Printers.Any(p => (string)p.Value["fiscalUUID"] == fiscalUuid))
                        Printers[fiscalUuid] = new JsonObject { ["fiscalUUID"] = fiscalUuid };
                    foreach (KeyValuePair<string, JsonNode> p in Printers)
                    {
                        if ((string)p.Value["fiscalUUID"] != fiscalUuid)
                            continue;
                        if (route.EndsWith("UpdatePrinterStatus"))
                            p.Value["status"] = "CENSITO";
                        return new JsonObject { ["errorCode"] = 0, ["errorDescription"] = "",
                            ["Value"] = new JsonObject { ["serialNumber"] = p.Key, ["doIT"] = (bool?)p.Value["doIT"] ?? false,
                                ["status"] = (string)p.Value["status"] ?? "" } };
                    }
                    return new JsonObject { ["errorCode"] = 404, ["errorDescription"] = "Stampante sconosciuta: " + fiscalUuid };
                }
                case "POST /admin/action":
                {
                    JsonObject action = JsonNode.Parse(text).AsObject();
                    if (action["Id"] == null)
                        action["Id"] = nextActionId;
                    nextActionId = Math.Max(nextActionId, (int)action["Id"]) + 1;
                    if (action["FirmwareVersion"] != null)
                    {
                        string name = string.Format("FUSION_{0:00000000}.LZS", (int?)action["NewFwVersionId"] ?? 0);
                        Files[name] = MakeLzs((string)action["FirmwareVersion"], (int?)action["FirmwareSize"] ?? 1000);
                        action["DownloadUrl"] = baseUrl + "Firmware/" + name;
                    }
                    Actions.Add(action);
                    return action.DeepClone();
                }
                case "POST /admin/printer":
                {
                    JsonObject printer = JsonNode.Parse(text).AsObject();
                    Printers[(string)printer["serialNumber"]] = printer;
                    return printer.DeepClone();
                }
                case "GET /admin/state":
                    return new JsonObject { ["Statuses"] = Statuses.DeepClone(), ["Actions"] = Actions.DeepClone(),
                        ["Printers"] = Printers.DeepClone(), ["ClassChecks"] = ClassChecks.DeepClone() };
            }
            return null;
        }

        /// <summary>
        /// A firmware file in the .LZS layout the library checks (GlobalLibConst.LZS_HEADER_LENGTH,
        /// PrinterApi.verifyUpgFileSignature/verifyUpgFileVersion): 0-27 name, 28-39 release day,
        /// month, year digits and version v1 v2 v3, 40-71 SHA-256 of bytes 0-39 and the body; the body.
        /// </summary>
        static byte[] MakeLzs(string version, int size)
        {
            byte[] file = new byte[LZS_HEADER_LENGTH + size];
            Encoding.ASCII.GetBytes("FUSION " + version).CopyTo(file, 0);
            string date = DateTime.Today.ToString("ddMMyy");
            int[] at = { 28, 29, 31, 32, 34, 35 };
            for (int i = 0; i < 6; i++)
                file[at[i]] = (byte)(date[i] - '0');
            string[] v = version.Split('.');
            for (int i = 0; i < 3; i++)
                file[36 + i] = byte.Parse(v[i]);
            for (int i = 0; i < size; i++)
                file[LZS_HEADER_LENGTH + i] = (byte)(i * 31 % 251);
            // the firmware image begins with its own header: name and release, as above
            Array.Copy(file, 0, file, LZS_HEADER_LENGTH, Math.Min(40, size));
            byte[] signed = new byte[40 + size];
            Array.Copy(file, signed, 40);
            Array.Copy(file, LZS_HEADER_LENGTH, signed, 40, size);
            SHA256.HashData(signed).CopyTo(file, 40);
            return file;
        }
    }
}
