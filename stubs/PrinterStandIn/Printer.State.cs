// What the printer stand-in keeps in memory, shared by the handler files (Printer.*.cs).
using System;
using System.Collections.Generic;

namespace PrinterStandIn
{
    partial class Printer
    {
        /// <summary>Names under which the files opened by number ("7400" + "0601"/"0901") are kept in Files.</summary>
        const string Z_FILE = "0601", STATUS_FILE = "0901";

        /// <summary>The printer's file system: full name as the commands give it (e.g. mmc:0:\XML\a.xml) -> content.</summary>
        readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Folders created with CMD_CREATE_DIR (full names).</summary>
        readonly HashSet<string> Dirs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The 6000xxxx parameters: 4-digit number -> value as last written.</summary>
        readonly Dictionary<string, string> Parameters = new Dictionary<string, string>();
        /// <summary>The fiscal memory's free area (certificates and keys live there).</summary>
        readonly byte[] FreeArea = new byte[65536];

        /// <summary>Fiscal state shared by the handlers: serial number, day open since the last Z, closure counter.</summary>
        string SerialNumber = "99MEX000001";
        bool DayOpen = false;
        int ZNumber = 0;
    }
}
