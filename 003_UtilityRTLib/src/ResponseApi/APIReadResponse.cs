/*
 * Holds an API error code and description together with the printer's text reply. A default
 * instance reports error -1, a generic description and an empty reply, so a response counts as
 * failed unless the caller overwrites these fields.
 */
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace UtilityRTLib.ResponseApi
{
  [Obfuscation(Feature = "preserve-identity")]
  public class APIReadResponse
  {
    public int errorCode { get; set; }

    public string errorDesc { get; set; }

    public string printerResponse { get; set; }

    public APIReadResponse()
    {
      this.errorCode = -1;
      this.errorDesc = "Generic Errror";
      this.printerResponse = "";
    }

    public APIReadResponse(int errorCode, string errorDesc, string printerResponse)
    {
      this.errorCode = errorCode;
      this.errorDesc = errorDesc;
      this.printerResponse = printerResponse;
    }
  }
}
