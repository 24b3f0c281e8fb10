using System;
using System.Collections.Generic;

namespace UtilityRTLib.Utils
{
    /// <summary>
    /// One [section] of an INI text with its key=value pairs in file order.
    /// </summary>
    public class INISection
    {
        public string name;
        public List<KeyValueGeneric> properties = new List<KeyValueGeneric>();
    }

    /// <summary>
    /// Parses INI text as the printer writes it (Z file, status file): "[SECTION]" lines open a
    /// section, "KEY=VALUE" lines belong to the last one; blank lines and ';' comments are skipped.
    /// </summary>
    public class INIFile
    {
        public List<INISection> listSections = new List<INISection>();

        public INIFile(string iniText)
        {
            INISection current = null;
            foreach (string rawLine in (iniText ?? "").Split('\n'))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = new INISection();
                    current.name = line.Substring(1, line.Length - 2).Trim();
                    listSections.Add(current);
                }
                else if (current != null && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    KeyValueGeneric kv = new KeyValueGeneric();
                    kv.key = line.Substring(0, eq).Trim();
                    kv.value = line.Substring(eq + 1).Trim();
                    current.properties.Add(kv);
                }
            }
        }

        public List<string> getAllSectionNames()
        {
            return listSections.ConvertAll(s => s.name);
        }

        public int getLengthSectionNames()
        {
            return listSections.Count;
        }

        /// <summary>
        /// Value of key in section, "" when either is missing.
        /// </summary>
        public string getStrProperty(string section, string key)
        {
            INISection s = listSections.Find(x => x.name == section);
            KeyValueGeneric kv = s == null ? null : s.properties.Find(p => p.key == key);
            return kv == null ? "" : kv.value;
        }
    }
}
