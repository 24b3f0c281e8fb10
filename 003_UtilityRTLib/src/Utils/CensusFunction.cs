using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using UtilityRTLib.Enum;
using UtilityRTLib.Log;
using UtilityRTLib.RemoteControl;
using UtilityRTLib.ResponseApi;

namespace UtilityRTLib.Utils
{
    /// <summary>
    /// The checks the census runs on the maker's server first: a printer made before November
    /// 2018 may be censused only when the server allows its telematic migration (DoIT); after the
    /// census the server is told the printer's new state. Same server and basic-auth POST as
    /// RemoteControlFunction.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "preserve-identity")]
    public class CensusFunction
    {
        FSysPrinterUtils fSysPrinter;

        public CensusFunction(PrinterApi printer)
        {
            fSysPrinter = new FSysPrinterUtils(printer);
        }

        /// <summary>
        /// Asks the server the factory date of this printer (serial number from the status file) in
        /// Data. Errors come back in errorCode/errorDescription, never as an exception.
        /// </summary>
        public CensusResponse getPrinterDateFactory()
        {
            CensusResponse response = new CensusResponse();
            try
            {
                string serialNumber = "";
                List<String> rawData = fSysPrinter.FSysReadFilePrnStatusAsArray();
                for (int i = 0; i < rawData.Count; i++)
                {
                    if (rawData[i].StartsWith("serial_number|"))
                        serialNumber = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                }
                if (serialNumber.Equals(""))
                {
                    response.errorCode = -1;
                    response.errorDescription = "Matricola della stampante non letta";
                    return response;
                }
                response = JsonConvert.DeserializeObject<CensusResponse>(RemoteControlFunction.postRequest(getHost() + "Census/GetPrinterDateFactory?serialNumber=" + serialNumber, ""));
            }
            catch (Exception ex)
            {
                AppLog.LogMessageOnFile(ex);
                response.errorCode = -1;
                response.errorDescription = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// True when the server gave a factory date (dd/MM/yyyy) before 1 November 2018.
        /// </summary>
        public bool checkPrinterDateFactoryBeforeNov18(CensusResponse response)
        {
            DateTime dateFactory;
            if (response == null || response.errorCode != 0 || response.Data == null ||
                !DateTime.TryParseExact(response.Data.dateFactory, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateFactory))
            {
                return false;
            }
            return dateFactory < new DateTime(2018, 11, 1);
        }

        /// <summary>
        /// Asks the server whether the old printer with this fiscal id may migrate (Value.doIT).
        /// Returns null when the server cannot be reached.
        /// </summary>
        public CensusResponse callServerPrinterSer(string fiscalUuid)
        {
            try
            {
                return JsonConvert.DeserializeObject<CensusResponse>(RemoteControlFunction.postRequest(getHost() + "Census/CheckPrinter?fiscalUUID=" + fiscalUuid, ""));
            }
            catch (Exception ex)
            {
                AppLog.LogMessageOnFile(ex);
                return null;
            }
        }

        public bool checkPrinterDoIT(CensusResponse response)
        {
            return response != null && response.Value != null && response.Value.doIT;
        }

        /// <summary>
        /// Tells the server that the printer with this fiscal id has been censused. Returns null
        /// when the server cannot be reached.
        /// </summary>
        public static CensusResponse updatePrinterStatusSer(string fiscalUuid)
        {
            try
            {
                return JsonConvert.DeserializeObject<CensusResponse>(RemoteControlFunction.postRequest(getHost() + "Census/UpdatePrinterStatus?fiscalUUID=" + fiscalUuid, ""));
            }
            catch (Exception ex)
            {
                AppLog.LogMessageOnFile(ex);
                return null;
            }
        }

        private static string getHost()
        {
            return GlobalLibConst.ENVIRONMENT == EnvironmentEnum.Production ? RemoteControlSettings.SERVER_PATH_PROD : RemoteControlSettings.SERVER_PATH_TEST;
        }
    }
}
