using System.Reflection;

namespace UtilityRTLib.Utils
{
    /// <summary>
    /// Result of a lottery operation; AEResponse carries its fields.
    /// </summary>
    [Obfuscation(Feature = "preserve-identity")]
    public class LotteryResponse
    {
    }

    /// <summary>
    /// Result of a printer or tax-agency operation. A new instance means "no error".
    /// </summary>
    [Obfuscation(Feature = "preserve-identity")]
    public class AEResponse : LotteryResponse
    {
        public bool errorPresent = false;
        public string errorDescription = "";
        public string errorCode = "";
        public string xmlResponse = "";
        public bool xmlResponsePresent = false;
        /// <summary>
        /// A newer firmware is available; its version travels in errorDescription.
        /// </summary>
        public bool updatePresent = false;
        public bool printerError = false;
        public string printerErrorMessage = "";
        public string printerErrorCommand = "";
        public object data = null;
        public int httpRespCode = 0;
        public bool signatureValid = true;
        /// <summary>
        /// Closures still waiting to be sent.
        /// </summary>
        public int spoolCounter = 0;

        public bool containsErrors()
        {
            return errorPresent || printerError || !signatureValid;
        }

        public bool containsUpdate()
        {
            return updatePresent;
        }

        public void resetErrors()
        {
            errorPresent = false;
            errorDescription = "";
            errorCode = "";
            printerError = false;
            printerErrorMessage = "";
            printerErrorCommand = "";
        }
    }
}
