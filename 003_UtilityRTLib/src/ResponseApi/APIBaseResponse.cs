/*
 * Carries an integer error code and a text description for API results. The parameterless
 * constructor starts in a failed state (code -1 with a generic text) until real values are set.
 */
using System.Reflection;

namespace UtilityRTLib.ResponseApi
{
  [Obfuscation(Feature = "preserve-identity")]
  public class APIBaseResponse
  {
    public int errorCode { get; set; }

    public string errorDesc { get; set; }

    public APIBaseResponse()
    {
      this.errorCode = -1;
      this.errorDesc = "GenericError";
    }

    public APIBaseResponse(int errorCode, string errorDesc)
    {
      this.errorCode = errorCode;
      this.errorDesc = errorDesc;
    }
  }
}
