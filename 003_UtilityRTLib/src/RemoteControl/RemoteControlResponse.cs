using Newtonsoft.Json;
using UtilityRTLib.Utils;

namespace UtilityRTLib.RemoteControl
{
    /// <summary>
    /// Server answer to a device status post, filled by Json.NET through the private fields
    /// marked JsonProperty: code 0 = licence on, 8000-8099 = licence off; RowsUpdateCount 1 = the
    /// status was stored; Actions = the actions the server holds for the device (may be null).
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "preserve-name-binding")]
    public class RemoteControlResponse
    {
        [JsonProperty]
        private int ErrorCode;
        [JsonProperty]
        private string ErrorDescription;
        [JsonProperty]
        private int RowsUpdateCount;
        [JsonProperty]
        private RemoteControlUpdateAction[] Actions;

        public RemoteControlResponse()
        {
            this.ErrorCode = 0;
            this.ErrorDescription = "";
            this.RowsUpdateCount = 0;
            this.Actions = null;
        }

        public int getErrorCode()
        {
            return this.ErrorCode;
        }

        public string getErrorDescription()
        {
            return this.ErrorDescription;
        }

        public int getRowsUpdateCount()
        {
            return this.RowsUpdateCount;
        }

        public RemoteControlUpdateAction[] getActions()
        {
            return this.Actions;
        }
    }
}
