/*
 * A mutable key and value pair of strings, as INIFile stores each property.
 */
namespace UtilityRTLib.Utils
{
    public class KeyValueGeneric
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
