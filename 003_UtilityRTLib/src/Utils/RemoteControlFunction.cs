/*
 * Reads the printer's status lines into a RemoteControlDeviceStatus and posts it as JSON to the
 * remote-control server chosen by GlobalLibConst.ENVIRONMENT. The reply's error code switches the
 * printer's firmware licence on or off. Actions in the reply that are not yet in the local SQLite
 * store are inserted with the sent-by-server status. A null from getPrinterRemoteStatus passed to
 * callServerPrinterSer makes it return null without contacting the server.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using UtilityRTLib.Enum;
using UtilityRTLib.Log;
using UtilityRTLib.RemoteControl;

namespace UtilityRTLib.Utils
{
    [System.Reflection.Obfuscation(Feature = "preserve-identity")]
    public class RemoteControlFunction
    {
        /// <summary>
        /// Both fields wrap the PrinterApi given to the constructor: fSysPrinter reads the status
        /// lines, and printer receives the licence command.
        /// </summary>
        FSysPrinterUtils fSysPrinter;
        PrinterApi printer;

        public RemoteControlFunction(PrinterApi printer)
        {
            fSysPrinter = new FSysPrinterUtils(printer);
            this.printer = printer;
        }

        /// <summary>
        /// Returns null when the read yields null or no lines, or when reading or construction
        /// throws. The exception is discarded, so callers cannot tell these cases apart.
        /// </summary>
        public RemoteControlDeviceStatus getPrinterRemoteStatus()
        {
            RemoteControlDeviceStatus status = null;
            try
            {
                List<String> rawData = fSysPrinter.FSysReadFilePrnStatusAsArray();

                if (rawData != null && rawData.Count > 0)
                {
                    status = new RemoteControlDeviceStatus(rawData);
                }
            }
            catch (Exception)
            {

            }
            return status;
        }

        public RemoteControlResponse callServerPrinterSer(RemoteControlDeviceStatus status)
        {
            if (status != null)
            {
                string host = GlobalLibConst.ENVIRONMENT == EnvironmentEnum.Production ? RemoteControlSettings.SERVER_PATH_PROD : RemoteControlSettings.SERVER_PATH_TEST;
                String json = JsonConvert.SerializeObject(status);
                var SerialNumber = status.getSerial_number();
                // Dots are removed, so "1.2.3" is sent as "123"; both values go into the query
                // string as they are.
                var FwVersion = status.getFw_rel().Replace(".", "");
                // An error from postRequest, including a non-success HTTP reply that GetResponse
                // raises as WebException, reaches the caller before anything is logged.
                RemoteControlResponse resMsg = JsonConvert.DeserializeObject<RemoteControlResponse>(postRequest(host + "RemoteControl/UpdateDeviceStatusCustom?serialNumber=" + SerialNumber + "&fwVersion=" + FwVersion, json));
                AppLog.LogMessageOnFile(host + "RemoteControl/UpdateDeviceStatusCustom?serialNumber=" + SerialNumber + "&fwVersion=" + FwVersion);                
                AppLog.LogMessageOnFile(json);
                var errCodeMsg = resMsg.getErrorCode();
                // Error code 0 sets the licence to 1, and codes 8000 through 8099 set it to 0; any
                // other code leaves it unchanged. For example, 8042 gives 0, and 8100 changes
                // nothing.
                if(errCodeMsg == 0)
                {
                    printer.PerformFwLicenceSet(1);
                }
                else if(8000 <= errCodeMsg && errCodeMsg < 8100)
                {
                    printer.PerformFwLicenceSet(0);
                }
                RemoteControlUpdateAction[] actions = resMsg.getActions();
                if (actions != null && actions.Length > 0)
                {
                    for (int i = 0; i < actions.Length; i++)
                    {
                        // An id of -1 from the lookup means the action is not yet stored. Only
                        // such actions are inserted, as sent by the server, so repeated replies never
                        // duplicate or reset existing actions.
                        DBSqliteManager dbs = new DBSqliteManager();
                        RemoteControlUpdateAction action;
                        try
                        {
                            action = dbs.getRemoteControlUpdateActionById(actions[i].getId());
                        }
                        finally
                        {
                            dbs.closeConn();
                        }
                        if (action.getId() == -1)
                        {
                            actions[i].setStatusId(RemoteControlSettings.REMOTE_ACTION_STATUS_SENT_BY_SERVER);
                            dbs = new DBSqliteManager();
                            try
                            {
                                dbs.insertRemoteControlActionItem(actions[i]);
                            }
                            finally
                            {
                                dbs.closeConn();
                            }
                        }
                    }
                }


                return resMsg;
            }

            return null;
        }

        /// <summary>
        /// Sends postData with HTTP Basic authentication and returns the response body as a string.
        /// The request and response streams are disposed even when writing or reading fails.
        /// </summary>
        internal static String postRequest(string url, string postData)
        {
            HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(url);
            // The JSON is sent as UTF-8, so non-ASCII characters, for example in retailer text,
            // reach the server as they are.
            var byteData = Encoding.UTF8.GetBytes(postData);
            // Credentials are encoded as ASCII, so any non-ASCII character in them becomes '?'
            // before the base64 step.
            var base64Key = System.Convert.ToBase64String(System.Text.ASCIIEncoding.ASCII.GetBytes(RemoteControlSettings.BASIC_AUTH_USR + ":" + RemoteControlSettings.BASIC_AUTH_PWD));

            httpWReq.Method = "POST";
            httpWReq.ContentType = "application/x-www-form-urlencoded";
            // ContentLength must be the UTF-8 byte count, not the character count, or the bytes
            // written would not match the declared length.
            httpWReq.ContentLength = byteData.Length;

            httpWReq.Headers.Add("Authorization", "Basic " + base64Key);

            using (var stream = httpWReq.GetRequestStream())
            {
                stream.Write(byteData, 0, byteData.Length);
            }

            using (var response = (HttpWebResponse)httpWReq.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                var responseString = reader.ReadToEnd();

                return responseString;
            }
        }
    }
}
