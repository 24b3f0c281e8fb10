/*
 * Asks the remote control server which firmware class a printer may run, and mirrors the answer on
 * the printer's licence flag. callServerPrinterSer builds a query URL from the status object's
 * serial number and target class. It sends the URL through postRequest as an empty-body POST with
 * Basic authentication and deserializes the JSON reply. Code 0 sets the licence to 1, codes 8000
 * to 8099 set it to 0, and any other code leaves the printer untouched; the parsed response is
 * returned in every non-null case.
 */
using System;
using UtilityRTLib;
using UtilityRTLib.Enum;
using UtilityRTLib.RemoteControl;
using UtilityRTLib.Utils;
using UtilityRTLib.WebAPI.dao;
using Newtonsoft.Json;
using System.IO;
using System.Net;
using System.Text;

namespace UtilityRTLib.WebAPI
{
  public class Check4FirmwareFunction
  {
    private PrinterApi printer;

    public Check4FirmwareFunction(PrinterApi printer)
    {
      this.printer = printer;
    }

    public Check4FirmwareResponse callServerPrinterSer(ClassUpdateDeviceStatus status)
    {
      if (status != null)
      {
        // The server base comes from the global environment setting, not from the constructor or a
        // parameter.
        string host = GlobalLibConst.ENVIRONMENT == EnvironmentEnum.Production ? RemoteControlSettings.SERVER_PATH_PROD : RemoteControlSettings.SERVER_PATH_TEST;
        string serialNumber = status.getserial_number();
        string fwTargetClass = status.getfw_class_law();
        Check4FirmwareResponse response = JsonConvert.DeserializeObject<Check4FirmwareResponse>(this.postRequest(host + "RemoteControl/Check4FirmwareClass?serialNumber=" + serialNumber + "&fwTargetClass=" + fwTargetClass, ""));
        int errorCode = response.getErrorCode();
        if (errorCode == 0)
        {
          this.printer.PerformFwLicenceSet(1);
          return response;
        }
        // For example, 8042 clears the licence, while 8100 and 7999 change nothing.
        if (errorCode >= 8000 && errorCode < 8100)
          this.printer.PerformFwLicenceSet(0);
        return response;
      }
      return null;
    }

    /// <summary>
    /// The body is ASCII-encoded, so the empty string sent by callServerPrinterSer gives a
    /// ContentLength of 0. Network failures and non-success HTTP statuses surface as WebException
    /// from GetResponse and are not caught here.
    /// </summary>
    private string postRequest(string url, string postData)
    {
      HttpWebRequest httpWebRequest = (HttpWebRequest) WebRequest.Create(url);
      byte[] bytes = Encoding.ASCII.GetBytes(postData);
      string base64Key = Convert.ToBase64String(Encoding.ASCII.GetBytes(RemoteControlSettings.BASIC_AUTH_USR + ":" + RemoteControlSettings.BASIC_AUTH_PWD));
      httpWebRequest.Method = "POST";
      httpWebRequest.ContentType = "application/x-www-form-urlencoded";
      httpWebRequest.ContentLength = bytes.Length;
      httpWebRequest.Headers.Add("Authorization", "Basic " + base64Key);
      using (Stream requestStream = httpWebRequest.GetRequestStream())
        requestStream.Write(bytes, 0, bytes.Length);
      using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
      using (StreamReader reader = new StreamReader(response.GetResponseStream()))
        return reader.ReadToEnd();
    }
  }
}
