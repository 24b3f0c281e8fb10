using System.Reflection;

namespace UtilityRTLib.Utils
{
    /// <summary>
    /// The maker's census server's record of a printer (CensusResponse.Data).
    /// </summary>
    [Obfuscation(Feature = "preserve-identity")]
    public class CensusPrinter
    {
        public string serialNumber { get; set; }
        /// <summary>
        /// Factory date, dd/MM/yyyy.
        /// </summary>
        public string dateFactory { get; set; }
    }

    /// <summary>
    /// The census server's device state (CensusResponse.Value).
    /// </summary>
    [Obfuscation(Feature = "preserve-identity")]
    public class CensusDevice
    {
        public string serialNumber { get; set; }
        public bool doIT { get; set; }
        public string status { get; set; }
    }
}
