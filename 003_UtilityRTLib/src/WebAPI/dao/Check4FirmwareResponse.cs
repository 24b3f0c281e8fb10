/*
 * Holds the server's firmware-class answer. Each private field carries JsonProperty so Json.NET
 * can fill it during deserialization, and callers read or change it through the get/set pairs. A
 * new instance reads as success: code 0, an empty description and a null Value.
 */
using Newtonsoft.Json;

namespace UtilityRTLib.WebAPI.dao
{
  public class Check4FirmwareResponse
  {
    [JsonProperty]
    private int ErrorCode;
    [JsonProperty]
    private string ErrorDescription;
    [JsonProperty]
    private RemoteControllableFirmwareTargetClass Value;

    public Check4FirmwareResponse()
    {
      this.setErrorCode(0);
      this.setErrorDescription("");
      this.Value = null;
    }

    public int getErrorCode()
    {
      return this.ErrorCode;
    }

    public void setErrorCode(int value)
    {
      this.ErrorCode = value;
    }

    public string getErrorDescription()
    {
      return this.ErrorDescription;
    }

    public void setErrorDescription(string value)
    {
      this.ErrorDescription = value;
    }

    public RemoteControllableFirmwareTargetClass getValue()
    {
      return this.Value;
    }

    public void setValue(RemoteControllableFirmwareTargetClass value)
    {
      this.Value = value;
    }
  }
}
