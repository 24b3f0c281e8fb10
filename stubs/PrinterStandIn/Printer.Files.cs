// Printer stand-in: the printer's file system (74xx) and the fiscal memory's free area (7420), kept
// in memory (Printer.State.cs). One file open at a time. Open modes: odd = text, even = binary
// (01/02 read, 03 write from empty, 04 write in place, 05/06 append); a binary read answers hex.
// Replies: read "nnn" + data (nnn = characters or bytes), "ERR12" at end of file or on a bad request.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrinterStandIn
{
    partial class Printer
    {
        /// <summary>The error these handlers answer: 12, "Dati non Congruenti".</summary>
        const string FS_ERR = "ERR12";

        string openFile;
        bool openText;
        int filePos;
        List<string> findList = new List<string>();
        int findIndex;
        string copySource, copyDestination;

        /// <summary>A name as kept in Files/Dirs: separators as one '\', none at the end.</summary>
        static string FsName(string name)
        {
            string[] parts = name.Split('\\', '/').Where(p => p.Length > 0).ToArray();
            return string.Join("\\", parts);
        }

        /// <summary>The name after a 3-digit length at index start of message, or null.</summary>
        static string LengthName(string message, int start)
        {
            int length;
            if (message.Length < start + 3 || !int.TryParse(message.Substring(start, 3), out length)
                || message.Length < start + 3 + length)
                return null;
            return FsName(message.Substring(start + 3, length));
        }

        bool FolderExists(string folder)
        {
            return folder.IndexOf('\\') < 0 || Dirs.Contains(folder)
                || Files.Keys.Concat(Dirs).Any(n => n.StartsWith(folder + "\\", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Writes data at the open file's position, growing it as needed.</summary>
        string WriteOpen(byte[] data)
        {
            if (openFile == null)
                return FS_ERR;
            byte[] content = Files[openFile];
            if (content.Length < filePos + data.Length)
                Array.Resize(ref content, filePos + data.Length);
            Array.Copy(data, 0, content, filePos, data.Length);
            Files[openFile] = content;
            filePos += data.Length;
            return "";
        }

        void RegisterFiles()
        {
            Dirs.Add("mmc:0:\\XML");
            Handlers["7400"] = message =>
            {
                string name = null, mode = "01";
                if (message.Length == 8)
                    name = message.Substring(4);                 // by number: 0601 Z file, 0901 status file
                else if (message.Length > 8 && message.Substring(4, 2) == "00")
                {
                    mode = message.Substring(6, 2);
                    name = LengthName(message, 8);
                }
                if (name == null || Array.IndexOf(new[] { "01", "02", "03", "04", "05", "06" }, mode) < 0
                    || (mode == "01" || mode == "02") && !Files.ContainsKey(name))
                    return FS_ERR;
                if (mode == "03" || !Files.ContainsKey(name))
                    Files[name] = new byte[0];
                openFile = name;
                openText = mode[1] % 2 == 1;
                filePos = mode == "05" || mode == "06" ? Files[name].Length : 0;
                return "";
            };
            Handlers["7401"] = message =>
            {
                int offset;
                if (openFile == null || message.Length != 15 || !int.TryParse(message.Substring(4, 10), out offset))
                    return FS_ERR;
                if (Files[openFile].Length < offset)
                {
                    byte[] content = Files[openFile];
                    Array.Resize(ref content, offset);
                    Files[openFile] = content;
                }
                filePos = offset;
                return "";
            };
            Handlers["7403"] = message =>
            {
                int count;
                if (openFile == null || !int.TryParse(message.Substring(4), out count))
                    return FS_ERR;
                byte[] content = Files[openFile];
                count = Math.Min(count, content.Length - filePos);
                if (count <= 0)
                    return FS_ERR;
                byte[] chunk = new byte[count];
                Array.Copy(content, filePos, chunk, 0, count);
                filePos += count;
                return count.ToString("000") + (openText ? Encoding.Latin1.GetString(chunk) : Convert.ToHexString(chunk));
            };
            Handlers["7404"] = message =>
                message.Length < 7 ? FS_ERR : WriteOpen(Encoding.Latin1.GetBytes(message.Substring(7)));
            Handlers["7405"] = message =>
            {
                int count;
                if (message.Length < 7 || !int.TryParse(message.Substring(4, 3), out count) || message.Length != 7 + 2 * count)
                    return FS_ERR;
                return WriteOpen(Convert.FromHexString(message.Substring(7)));
            };
            Handlers["7406"] = message => openFile == null ? FS_ERR : "";
            RawHandlers["7406"] = (message, data) => WriteOpen(data);
            Handlers["7408"] = message =>
            {
                openFile = null;
                return "";
            };

            Handlers["7410"] = message =>
            {
                string folder = LengthName(message, 4);
                if (folder == null)
                    return FS_ERR;
                string pattern = "*";
                int last = folder.LastIndexOf('\\');
                if (last >= 0 && folder.Substring(last).IndexOfAny(new[] { '*', '?' }) >= 0)
                {
                    pattern = folder.Substring(last + 1);
                    folder = folder.Substring(0, last);
                }
                if (!FolderExists(folder))
                    return FS_ERR;
                string regex = "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
                findList = new List<string> { ".", ".." };
                findList.AddRange(Files.Keys.Concat(Dirs)
                    .Where(n => n.StartsWith(folder + "\\", StringComparison.OrdinalIgnoreCase))
                    .Select(n => n.Substring(folder.Length + 1).Split('\\')[0])
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .Where(n => System.Text.RegularExpressions.Regex.IsMatch(n, regex, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    .OrderBy(n => n, StringComparer.OrdinalIgnoreCase));
                findIndex = 0;
                return Handlers["7411"](message);
            };
            Handlers["7411"] = message =>
            {
                if (findIndex >= findList.Count)
                    return FS_ERR;
                string name = findList[findIndex++];
                return name.Length.ToString("000") + name;
            };
            Handlers["7412"] = message =>
            {
                findList.Clear();
                return "";
            };
            Handlers["7413"] = message =>
            {
                string name = LengthName(message, 4);
                return name != null && (Files.Remove(name) || Dirs.Remove(name)) ? "" : FS_ERR;
            };
            Handlers["7414"] = message =>
            {
                string step = message.Length > 4 ? message.Substring(4, 1) : "";
                if (step == "0")
                {
                    copySource = LengthName(message, 5);
                    return copySource != null && Files.ContainsKey(copySource) ? "" : FS_ERR;
                }
                if (step == "1")
                {
                    copyDestination = LengthName(message, 5);
                    return copyDestination != null ? "" : FS_ERR;
                }
                if (step != "2" || copySource == null || copyDestination == null || !Files.ContainsKey(copySource))
                    return FS_ERR;
                Files[copyDestination] = (byte[])Files[copySource].Clone();
                copySource = copyDestination = null;
                return "";
            };
            Handlers["7415"] = message =>
            {
                string name = LengthName(message, 4);
                if (name == null)
                    return FS_ERR;
                Dirs.Add(name);
                return "";
            };

            Handlers["7420"] = message =>
            {
                string step = message.Length >= 6 ? message.Substring(4, 2) : "";
                if (step == "01")
                    return "";
                if (step == "02")
                {
                    Array.Clear(FreeArea, 0, FreeArea.Length);
                    return "";
                }
                long offset;
                int count;
                if (message.Length < 19 || !long.TryParse(message.Substring(6, 10), out offset)
                    || !int.TryParse(message.Substring(16, 3), out count) || offset + count > FreeArea.Length)
                    return FS_ERR;
                if (step == "03" && message.Length == 19)
                    return Convert.ToHexString(FreeArea, (int)offset, count);
                if (step == "04" && message.Length == 19 + 2 * count)
                {
                    Convert.FromHexString(message.Substring(19)).CopyTo(FreeArea, offset);
                    return "";
                }
                return FS_ERR;
            };
        }
    }
}
