using System.Reflection;
using UtilityRTLib.ResponseApi;

namespace UtilityRTLib
{
    /// <summary>
    /// Result of opening the printer link.
    /// </summary>
    [Obfuscation(Feature = "preserve-identity")]
    public class PrinterMessage : APIBaseResponse
    {
        public PrinterMessage(int errorCode, string errorDesc) : base(errorCode, errorDesc)
        {
        }
    }
}
