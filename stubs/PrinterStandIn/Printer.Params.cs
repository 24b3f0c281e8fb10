// Printer stand-in: date and time (1001 read, 4001 set, ddMMyyHHmm), firmware version (1003: the
// model in 7 characters, then the version), totals version (1512: "1" = version 7) and the
// 6000nnnn parameters: "6000nnnn" reads "nnnn" + length(3) + value, "6000nnnn" + length(3) + value
// writes; a parameter never written reads "0".
using System;
using System.Globalization;

namespace PrinterStandIn
{
    partial class Printer
    {
        /// <summary>Firmware version the printer reports (1003).</summary>
        string FirmwareVersion = "7.00.01";
        /// <summary>How far the printer's clock is from this machine's (set by 4001).</summary>
        TimeSpan ClockOffset = TimeSpan.Zero;

        /// <summary>The printer's date and time.</summary>
        DateTime PrinterClock()
        {
            return DateTime.Now + ClockOffset;
        }

        void RegisterParams()
        {
            Handlers["1001"] = message => PrinterClock().ToString("ddMMyyHHmm");
            Handlers["4001"] = message =>
            {
                DateTime date;
                if (!DateTime.TryParseExact(message.Substring(4), "ddMMyyHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    return FS_ERR;
                ClockOffset = date - DateTime.Now;
                return "";
            };
            Handlers["1003"] = message => "FUSION " + FirmwareVersion;
            Handlers["1512"] = message => "1";
            Handlers["6000"] = message =>
            {
                if (message.Length == 8)
                {
                    string value;
                    if (!Parameters.TryGetValue(message.Substring(4), out value))
                        value = "0";
                    return message.Substring(4) + value.Length.ToString("000") + value;
                }
                int length;
                if (message.Length < 11 || !int.TryParse(message.Substring(8, 3), out length) || message.Length != 11 + length)
                    return FS_ERR;
                Parameters[message.Substring(4, 4)] = message.Substring(11);
                return "";
            };
        }
    }
}
