/*
 * Keeps a small XML settings file in the user data folder and converts Unix timestamps to local
 * time. CreateCustomAppSettings writes the file once, with a root element and two COM defaults.
 * UpdateCustomAppSettings and ReadCustomAppSettings reload the file on every call. Before either
 * of them writes or reads a key that the file lacks, they add it under the root with the value
 * from GetdefaultValueAppSettings. Both do nothing when the file is absent, so creation has to
 * happen first. Exceptions in these methods are logged through AppLog and not rethrown.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using UtilityRT.Log;
using UtilityRT.Utils;
using System.Xml;
using System.Xml.Linq;

namespace UtilityRT.Utils
{
    public static class GlobalConf
    {
        public const string FILENAME_SETTINGS = "CustomConfig.xml";
        public const string NODE_SETTINGS_ROOT = "SettingsRoot";

        public const string NODE_SETTINGS_DEFAULT_COMTYPE = "DefaultComType";
        public const string NODE_SETTINGS_DEFAULT_COMNAME = "DefaultComPortName";
        public const string NODE_SETTINGS_DEFAULT_PRECONFIG = "DefaultComPreconfig";

        public const string NODE_SETTINGS_DEFAULT_F1 = "DefaultCommandF1";
        public const string NODE_SETTINGS_DEFAULT_F2 = "DefaultCommandF2";
        public const string NODE_SETTINGS_DEFAULT_F3 = "DefaultCommandF3";
        public const string NODE_SETTINGS_DEFAULT_F4 = "DefaultCommandF4";
        public const string NODE_SETTINGS_DEFAULT_F5 = "DefaultCommandF5";
        public const string NODE_SETTINGS_DEFAULT_F6 = "DefaultCommandF6";
        public const string NODE_SETTINGS_DEFAULT_F7 = "DefaultCommandF7";
        public const string NODE_SETTINGS_DEFAULT_F8 = "DefaultCommandF8";

        public static void CreateCustomAppSettings()
        {
            // Values are inserted without escaping, so formatting with DefaultComType and "0"
            // gives <DefaultComType>0</DefaultComType>.
            string eleTemplate = "<{0}>{1}</{0}>";
            string file = Path.Combine(GlobalConst.USER_DATA_FILES, FILENAME_SETTINGS);
            DirectoryInfo foldPath = new DirectoryInfo(GlobalConst.USER_DATA_FILES);
            if (!foldPath.Exists)
            {
                foldPath.Create();
            }

            // An existing file is never overwritten, so these defaults reach disk only when no
            // settings file exists yet.
            if (!File.Exists(file))
            {
                System.Text.StringBuilder rootNode = new System.Text.StringBuilder();
                try
                {
                    rootNode.Append("<" + NODE_SETTINGS_ROOT + ">");
                    rootNode.Append(String.Format(eleTemplate, NODE_SETTINGS_DEFAULT_COMTYPE, "0"));
                    rootNode.Append(String.Format(eleTemplate, NODE_SETTINGS_DEFAULT_COMNAME, "COM6"));
                    rootNode.Append("</" + NODE_SETTINGS_ROOT + ">");

                    // Parsing the built text checks that it is well-formed before saving; if it
                    // fails, the exception is logged and no file is written.
                    System.Xml.Linq.XDocument.Parse(rootNode.ToString()).Save(file);
                }
                catch (Exception ex)
                {
                    AppLog.LogMessageOnFile(ex);
                }
            }
        }

        public static void UpdateCustomAppSettings(string keyName, string newValue)
        {
            string file = Path.Combine(GlobalConst.USER_DATA_FILES, FILENAME_SETTINGS);

            try
            {
                if (File.Exists(file))
                {
                    System.Xml.Linq.XDocument docAppSett = System.Xml.Linq.XDocument.Load(file);

                    // Descendants matches at any depth, and every matching element receives the
                    // new value below.
                    var settKey = docAppSett.Descendants(keyName);

                    // When the key is missing, the element added here holds the default only
                    // briefly, because the loop below replaces it with newValue. If the root
                    // element is missing, Element returns null and the resulting exception is
                    // logged.
                    if (settKey.Count() == 0)
                    {
                        docAppSett.Element(NODE_SETTINGS_ROOT).Add(new XElement(keyName, GetdefaultValueAppSettings(keyName)));
                        settKey = docAppSett.Descendants(keyName);
                    }

                    foreach (System.Xml.Linq.XElement setting in settKey)
                    {
                        setting.Value = newValue;
                    }
                    // The document is saved whenever the file exists, even if the value was
                    // already the same.
                    docAppSett.Save(file);
                }
            }
            catch (System.IO.IOException e)
            {
                AppLog.LogMessageOnFile(e);
            }
            catch (Exception e)
            {
                AppLog.LogMessageOnFile(e);
            }
        }

        public static string ReadCustomAppSettings(string keyName)
        {
            string file = Path.Combine(GlobalConst.USER_DATA_FILES, FILENAME_SETTINGS);
            string ret = string.Empty;
            System.Xml.Linq.XDocument docAppSett;

            try
            {
                if (File.Exists(file))
                {
                    docAppSett = System.Xml.Linq.XDocument.Load(file);
                    // The missing key is added only to the in-memory document and never saved, so
                    // the caller gets the default, for example "99" for DefaultCommandF3, while
                    // the file stays unchanged.
                    if (docAppSett.Descendants(keyName).FirstOrDefault() == null)
                    {
                        docAppSett.Element(NODE_SETTINGS_ROOT).Add(new XElement(keyName, GetdefaultValueAppSettings(keyName)));
                    }
                    // Only the first matching element is read when the key appears more than once.
                    ret = docAppSett.Descendants(keyName).FirstOrDefault().Value;
                }
            }
            catch (Exception e)
            {
                AppLog.LogMessageOnFile(e);
            }
            // Returns an empty string if the file is missing or any exception occurred.
            return ret;
        }

        public static string GetdefaultValueAppSettings(string keyName)
        {
            string defVal = "";

            // Only the eight function-key commands get "99"; every other key, including the COM
            // entries, gets an empty string.
            switch (keyName)
            {
                case NODE_SETTINGS_DEFAULT_F1:
                case NODE_SETTINGS_DEFAULT_F2:
                case NODE_SETTINGS_DEFAULT_F3:
                case NODE_SETTINGS_DEFAULT_F4:
                case NODE_SETTINGS_DEFAULT_F5:
                case NODE_SETTINGS_DEFAULT_F6:
                case NODE_SETTINGS_DEFAULT_F7:
                case NODE_SETTINGS_DEFAULT_F8:
                    defVal = "99";
                    break;
                default:
                    break;
            }
            return defVal;
        }

        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            // Fractional and negative seconds are accepted; for example, 86400 gives 2 January
            // 1970 00:00 UTC, which is then shifted to the machine's local time zone.
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dtDateTime;
        }
    }
}
