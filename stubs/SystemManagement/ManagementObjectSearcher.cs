// Stand-in for System.Management (the Windows management query, WMI), which works on Windows only.
// UtilityRTLib compiles this file in its place off Windows (UtilityRTLib.csproj); on Windows it takes
// the real package. Only what RemoteControlDeviceStatus calls: a Win32_BaseBoard query answers this
// machine's main board, Manufacturer and SerialNumber read from /sys/class/dmi/id/board_vendor and
// board_serial; when they can't be read it finds no object. Any other query finds none. Disposing
// the searcher, its results or an object releases nothing here.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    internal class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectSearcher(string scope, string queryString) : this(queryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            ManagementObjectCollection found = new ManagementObjectCollection();
            if (query.Contains("Win32_BaseBoard", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    Dictionary<string, object> board = new Dictionary<string, object>();
                    board["Manufacturer"] = File.ReadAllText("/sys/class/dmi/id/board_vendor").Trim();
                    board["SerialNumber"] = File.ReadAllText("/sys/class/dmi/id/board_serial").Trim();
                    found.Add(new ManagementObject(board));
                }
                catch (Exception)
                {
                }
            }
            return found;
        }

        public void Dispose()
        {
        }
    }

    internal class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    internal class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> properties;

        public ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object GetPropertyValue(string propertyName)
        {
            return properties[propertyName];
        }

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
        }

        public void Dispose()
        {
        }
    }
}
