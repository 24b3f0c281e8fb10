/*
 * Bundles an error code and description with printer data and device data. It starts at code 0
 * with an empty description, and Data and Value stay null until assigned.
 */
using System.Reflection;
using UtilityRTLib.Utils;

namespace UtilityRTLib.ResponseApi
{
  [Obfuscation(Feature = "preserve-identity")]
  public class CensusResponse
  {
    public int errorCode { get; set; }

    public string errorDescription { get; set; }

    public CensusPrinter Data { get; set; }

    public CensusDevice Value { get; set; }

    public CensusResponse()
    {
      this.errorCode = 0;
      this.errorDescription = "";
    }
  }
}
