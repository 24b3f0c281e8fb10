/*
 * Builds the device status snapshot that RemoteControlFunction serializes to JSON and posts to the
 * remote-control server. The constructor fills it in a fixed order. First come the model-dependent
 * ids, then this library's file version, then a system id read from the Win32_BaseBoard WMI class.
 * After that it parses key|value status lines from the printer, and last it reads retailer values
 * and the agency flag from the local SQLite preferences, so a later source overwrites an earlier
 * one. Each field carries [JsonProperty], so Json.NET writes these private fields under their own
 * names. The get/set pairs each read or write one field, so a setter called after construction
 * changes what is sent.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using UtilityRTLib.Db;
using UtilityRTLib.Enum;
using UtilityRTLib.Log;

namespace UtilityRTLib.Utils
{
    /// <summary>
    /// Holds every value as a string, with "" as the default for anything nothing reports. Only
    /// err_mkey_present, err_mkey_valid and sw_registry_id start with other values.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "preserve-name-binding")]
    public class RemoteControlDeviceStatus
    {
        /// <summary>
        /// The field names are the JSON keys, because Json.NET uses the member name when
        /// [JsonProperty] gives none. Renaming a field renames the key the server receives.
        /// </summary>
        [JsonProperty]
        private string err_fm_present = "";
        [JsonProperty]
        private string err_ej_present = "";
        /// <summary>
        /// Starts at "0" rather than "", as err_mkey_valid below does, so the JSON holds "0" when
        /// the printer sends no line for this key.
        /// </summary>
        [JsonProperty]
        private string err_mkey_present = "0";
        [JsonProperty]
        private string err_mkey_valid = "0";
        [JsonProperty]
        private string err_ej_full = "";
        [JsonProperty]
        private string err_fm_full = "";
        [JsonProperty]
        private string err_hwinit_max = "";
        [JsonProperty]
        private string err_cert_expired = "";
        [JsonProperty]
        private string err_count = "";
        [JsonProperty]
        private string warn_ej_full = "";
        [JsonProperty]
        private string warn_fm_full = "";
        [JsonProperty]
        private string warn_hwinit_max = "";
        [JsonProperty]
        private string warn_cert_expired = "";
        [JsonProperty]
        private string warn_count = "";
        [JsonProperty]
        private string warn_hwinit_val = "";
        /// <summary>
        /// Besides its own use, this value replaces z_count in the constructor when the printer
        /// reports z_count as "0".
        /// </summary>
        [JsonProperty]
        private string warn_fm_full_val = "";
        [JsonProperty]
        private string warn_ej_full_val = "";
        [JsonProperty]
        private string err_fm_status = "";
        [JsonProperty]
        private string fm_status_val = "";
        [JsonProperty]
        private string serial_number = "";
        /// <summary>
        /// Set only from the printer model in the constructor; no status-line key reaches it, and
        /// models without a branch leave it "".
        /// </summary>
        [JsonProperty]
        private string registry_id = "";
        [JsonProperty]
        private string fw_rel = "";
        [JsonProperty]
        private string fw_rel_label = "";
        /// <summary>
        /// The six retailer fields can come from status lines, but the constructor then overwrites
        /// each one whose key is present in the remote service preferences.
        /// </summary>
        [JsonProperty]
        private string retailer_id = "";
        [JsonProperty]
        private string retailer_info = "";
        [JsonProperty]
        private string retailer_code = "";
        [JsonProperty]
        private string retailer_description = "";
        [JsonProperty]
        private string retailer_cap = "";
        [JsonProperty]
        private string retailer_country = "";
        /// <summary>
        /// Gets a default per printer model, but a master_id| status line overwrites it.
        /// </summary>
        [JsonProperty]
        private string master_id = "";
        /// <summary>
        /// No status-line key, model branch or accessor changes this field, so every instance
        /// serializes "3".
        /// </summary>
        [JsonProperty]
        private string sw_registry_id = "3";
        /// <summary>
        /// This field, sw_rel_label and sys_id are computed in the constructor and have no
        /// accessors, so they can't be changed after construction.
        /// </summary>
        [JsonProperty]
        private string sw_rel = "";
        [JsonProperty]
        private string sw_rel_label = "";
        [JsonProperty]
        private string sys_id = "";
        /// <summary>
        /// This field and every field after it down to fisc_date, except en_sanita, are matched by
        /// key name without the trailing '|'.
        /// </summary>
        [JsonProperty]
        private string rt_status = "";
        [JsonProperty]
        private string fw_class_law = "";
        [JsonProperty]
        private string fw_class_bypass_law = "";
        /// <summary>
        /// If the printer reports exactly "0", the constructor replaces this value with
        /// warn_fm_full_val.
        /// </summary>
        [JsonProperty]
        private string z_count = "";
        [JsonProperty]
        private string ej_freeMB = "";
        [JsonProperty]
        private string ej_sizeMB = "";
        [JsonProperty]
        private string is_test_environment = "";
        [JsonProperty]
        private string clo_pending = "";
        [JsonProperty]
        private string clo_discarded = "";
        [JsonProperty]
        private string n_tkt_today = "";
        [JsonProperty]
        private string n_ej_records = "";
        [JsonProperty]
        private string n_tkt_last_clo = "";
        [JsonProperty]
        private string n_ej = "";
        [JsonProperty]
        private string last_clo_time = "";
        [JsonProperty]
        private string cert_exp_date = "";
        [JsonProperty]
        private string en_lottery = "";
        [JsonProperty]
        private string nDoc_TOT_lottery = "";
        [JsonProperty]
        private string nDoc_PD_lottery = "";
        [JsonProperty]
        private string ej_line_max = "";
        [JsonProperty]
        private string ej_line_rem = "";
        [JsonProperty]
        private string batt_ram = "";
        [JsonProperty]
        private string vp_last_date = "";
        [JsonProperty]
        private string fm_clo_max = "";
        [JsonProperty]
        private string last_in_service_date = "";
        [JsonProperty]
        private string ver_telematica = "";
        [JsonProperty]
        private string in_ventilazione = "";
        [JsonProperty]
        private string en_arrotondamento = "";
        /// <summary>
        /// Not parsed from status lines; the constructor sets "1" or "0" from the SelectedAgency
        /// preference.
        /// </summary>
        [JsonProperty]
        private string en_sanita = "";
        [JsonProperty]
        private string fisc_date = "";

        /// <summary>
        /// rawData may be null or empty; parsing is then skipped and the other sources still fill
        /// their fields. The WMI queries and both database reads run on every call. Their
        /// exceptions, and a failing bool.Parse, leave the constructor, while errors during line
        /// parsing or while copying retailer preferences are only logged.
        /// </summary>
        public RemoteControlDeviceStatus(List<string> rawData)
        {
            // Example: SPICE_T gives registry_id "37" and master_id "00000000002". A model matched
            // by no branch keeps both fields "".
            if (GlobalLibConst.PRINTER_MODEL == PrinterModelEnum.FUSION)
            {
                registry_id = "36";
                master_id = "00000000001";
            }
            else if (GlobalLibConst.PRINTER_MODEL == PrinterModelEnum.SPICE_T)
            {
                registry_id = "37";
                master_id = "00000000002";
            }
            else if (GlobalLibConst.PRINTER_MODEL == PrinterModelEnum.UNKNOWN || GlobalLibConst.PRINTER_MODEL == PrinterModelEnum.GENIUS_13)
            {
                registry_id = "41";
                master_id = "00000000001";
            }

            // GetExecutingAssembly returns the assembly holding this class, so sw_rel is this
            // library's file version, not the host application's.
            FileVersionInfo applicationInfoFileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            sw_rel = applicationInfoFileVersion.FileVersion;
            sw_rel_label = String.Format("{0} {1} {2} ver. {3}", GlobalLibConst.factoryType, GlobalLibConst.PRINTER_MODEL, GlobalLibConst.ENVIRONMENT, sw_rel);

            //Get device ID
            ManagementObjectSearcher mos = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BaseBoard");
            string brandName = "Unknown";

            // If several baseboard objects are returned, the last one wins. A failing property
            // read is ignored, so the name stays "Unknown" or keeps the previous object's value.
            // The searchers, their results and each object are disposed once read.
            using (mos)
            using (ManagementObjectCollection boards = mos.Get())
            {
                foreach (ManagementObject board in boards)
                {
                    using (board)
                    {
                        try
                        {
                            brandName = board.GetPropertyValue("Manufacturer").ToString();
                        }
                        catch { }
                    }
                }
            }

            // A second query over the same WMI class reads the serial number. Without a scope it
            // runs against the default root\cimv2 namespace.
            ManagementObjectSearcher query = new ManagementObjectSearcher("Select * From Win32_BaseBoard");

            // A board that reports no serial number, as on many virtual machines, keeps "Unknown".
            string MotherboardSerialNumber = "Unknown";
            using (query)
            using (ManagementObjectCollection boards = query.Get())
            {
                foreach (ManagementObject mo in boards)
                {
                    using (mo)
                    {
                        // A board whose SerialNumber is null is skipped, so with several boards
                        // the last one that has a serial wins.
                        if (mo["SerialNumber"] != null)
                            MotherboardSerialNumber = mo["SerialNumber"].ToString();
                    }
                }
            }

            // Example: manufacturer "Maker", machine name "POS01" and no serial give
            // "Maker_POS01_Unknown".
            sys_id = String.Format("{0}_{1}_{2}", brandName, System.Environment.MachineName, MotherboardSerialNumber);

            // An exception on any line ends the whole loop. Fields set by earlier lines keep their
            // values, fields for later lines keep their defaults, and the exception is only
            // logged.
            try
            {
                if (rawData != null && rawData.Count > 0)
                {
                    for (int i = 0; i < rawData.Count; i++)
                    {
                        // IndexOf > 0 skips lines with no '|' and lines whose '|' is the first
                        // character, that is, lines with an empty key.
                        if (rawData[i].IndexOf("|") > 0)
                        {
                            // Keys are found with Contains anywhere in the line and the first
                            // matching branch wins, so each line sets at most one field. A later
                            // line with the same key overwrites an earlier one, and branch order
                            // decides where a line lands when one key name occurs inside another.
                            if (rawData[i].Contains("err_fm_present|"))
                            {
                                // Each value is everything after the first '|': "err_fm_present|1"
                                // yields "1", "x|1|2" yields "1|2" and "err_fm_present|" yields
                                // "".
                                err_fm_present = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("err_ej_present|"))
                            {
                                err_ej_present = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("err_mkey_present|"))
                            {
                                err_mkey_present = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("err_mkey_valid|"))
                            {
                                err_mkey_valid = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("err_ej_full|"))
                            {
                                err_ej_full = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("err_fm_full|"))
                            {
                                err_fm_full = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("err_hwinit_max|"))
                            {
                                err_hwinit_max = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("err_cert_expired|"))
                            {
                                err_cert_expired = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("err_count|"))
                            {
                                err_count = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("warn_ej_full|"))
                            {
                                warn_ej_full = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("warn_fm_full|"))
                            {
                                // A warn_fm_full_val| line does not reach this branch, because
                                // "warn_fm_full|" with the bar does not occur inside it.
                                warn_fm_full = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("warn_hwinit_max|"))
                            {
                                warn_hwinit_max = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("warn_cert_expired|"))
                            {
                                warn_cert_expired = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("warn_count|"))
                            {
                                warn_count = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("warn_hwinit_val|"))
                            {
                                warn_hwinit_val = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("warn_fm_full_val|"))
                            {
                                warn_fm_full_val = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("warn_ej_full_val|"))
                            {
                                warn_ej_full_val = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("err_fm_status|"))
                            {
                                err_fm_status = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("fm_status_val|"))
                            {
                                fm_status_val = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("serial_number|"))
                            {
                                serial_number = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("fw_rel|"))
                            {
                                // The trailing '|' keeps fw_rel_label| lines out of this branch;
                                // "fw_rel_label|..." does not contain "fw_rel|".
                                fw_rel = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("fw_rel_label|"))
                            {
                                fw_rel_label = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("retailer_id|"))
                            {
                                retailer_id = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("retailer_info|"))
                            {
                                retailer_info = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("retailer_code|"))
                            {
                                retailer_code = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("retailer_description|"))
                            {
                                retailer_description = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("retailer_cap|"))
                            {
                                retailer_cap = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("retailer_country|"))
                            {
                                retailer_country = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("master_id|"))
                            {
                                master_id = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("rt_status"))
                            {
                                rt_status = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("fw_class_law"))
                            {
                                fw_class_law = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("fw_class_bypass_law"))
                            {
                                fw_class_bypass_law = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("z_count"))
                            {
                                z_count = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("ej_freeMB"))
                            {
                                ej_freeMB = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("ej_sizeMB"))
                            {
                                ej_sizeMB = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("is_test_environment"))
                            {
                                is_test_environment = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("clo_pending"))
                            {
                                clo_pending = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("clo_discarded"))
                            {
                                clo_discarded = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("n_tkt_today"))
                            {
                                n_tkt_today = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("n_ej_records"))
                            {
                                n_ej_records = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("n_tkt_last_clo"))
                            {
                                n_tkt_last_clo = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("n_ej"))
                            {
                                // "n_ej" also occurs inside "n_ej_records" and "warn_ej_full",
                                // which are tested earlier. Moving this branch above them would
                                // send those lines here.
                                n_ej = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("last_clo_time"))
                            {
                                last_clo_time = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("cert_exp_date"))
                            {
                                cert_exp_date = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("en_lottery"))
                            {
                                en_lottery = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("nDoc_TOT_lottery"))
                            {
                                nDoc_TOT_lottery = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("nDoc_PD_lottery"))
                            {
                                nDoc_PD_lottery = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("ej_line_max"))
                            {
                                ej_line_max = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("ej_line_rem"))
                            {
                                ej_line_rem = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("batt_ram"))
                            {
                                batt_ram = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("vp_last_date"))
                            {
                                vp_last_date = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("fm_clo_max"))
                            {
                                fm_clo_max = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("last_in_service_date"))
                            {
                                last_in_service_date = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("ver_telematica"))
                            {
                                ver_telematica = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("in_ventilazione"))
                            {
                                in_ventilazione = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("en_arrotondamento"))
                            {
                                en_arrotondamento = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                            else if (rawData[i].Contains("fisc_date"))
                            {
                                // A line whose key matches none of the branches is ignored.
                                fisc_date = rawData[i].Substring(rawData[i].IndexOf("|") + 1);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.LogMessageOnFile(ex);
            }

            // Only the exact string "0" is replaced. For example, z_count|0 with
            // warn_fm_full_val|1500 leaves z_count "1500", and with no warn_fm_full_val line it
            // becomes "". An empty z_count is not replaced.
            if(z_count.Equals("0"))
            { 
                z_count = warn_fm_full_val;
            }
            
            // The connection is closed in finally, so a failing read still releases it, but the
            // exception then leaves the constructor.
            DBSqliteManager dbs = new DBSqliteManager();
            List<KeyValueGeneric> list;
            try
            {
                list = dbs.getRemoteServicePreferences();
            }
            finally
            {
                dbs.closeConn();
            }
            // A new manager is created because the previous one's connection was closed.
            dbs = new DBSqliteManager();
            // The "SelectedAgency" preference must hold text that bool.Parse accepts, such as
            // "True" or "False". Otherwise the constructor throws here, after the connection is
            // closed.
            bool isAgency;
            try
            {
                isAgency = bool.Parse(dbs.getPreference(DBPreferences.SelectedAgency));
            }
            finally
            {
                dbs.closeConn();
            }
            // Keys are compared exactly and case-sensitively, and other keys are ignored. A
            // duplicate key keeps its last value, and a present key overwrites the
            // printer-reported value with whatever it holds.
            try
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].key == "RetailerId")
                    {
                        retailer_id = list[i].value;
                    }
                    else if (list[i].key == "RetailerInfo")
                    {
                        retailer_info = list[i].value;
                    }
                    else if (list[i].key == "RetailerCode")
                    {
                        retailer_code = list[i].value;
                    }
                    else if (list[i].key == "RetailerDescription")
                    {
                        retailer_description = list[i].value;
                    }
                    else if (list[i].key == "RetailerCap")
                    {
                        retailer_cap = list[i].value;
                    }
                    else if (list[i].key == "RetailerCountry")
                    {
                        retailer_country = list[i].value;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in the loop, such as a null list, is logged; retailer fields set
                // before it keep their values.
                dbs.closeConn();
                AppLog.LogMessageOnFile(ex);
            }
            // isAgency was read before the retailer loop, so en_sanita is set even when that loop
            // fails.
            if (isAgency)
                en_sanita = "1";
            else
                en_sanita = "0";
        }

        public String getErr_fm_present()
        {
            return err_fm_present;
        }

        /// <summary>
        /// Each setter changes the field Json.NET reads, so a call before callServerPrinterSer
        /// changes the JSON sent.
        /// </summary>
        public void setErr_fm_present(String value)
        {
            this.err_fm_present = value;
        }

        public String getErr_ej_present()
        {
            return err_ej_present;
        }

        public void setErr_ej_present(String value)
        {
            this.err_ej_present = value;
        }

        public String getErr_mkey_present()
        {
            return err_mkey_present;
        }

        public void setErr_mkey_present(String value)
        {
            this.err_mkey_present = value;
        }

        public String getErr_mkey_valid()
        {
            return err_mkey_valid;
        }

        public void setErr_mkey_valid(String value)
        {
            this.err_mkey_valid = value;
        }

        public String getErr_ej_full()
        {
            return err_ej_full;
        }

        public void setErr_ej_full(String value)
        {
            this.err_ej_full = value;
        }

        public String getErr_fm_full()
        {
            return err_fm_full;
        }

        public void setErr_fm_full(String value)
        {
            this.err_fm_full = value;
        }

        public String getErr_hwinit_max()
        {
            return err_hwinit_max;
        }

        public void setErr_hwinit_max(String value)
        {
            this.err_hwinit_max = value;
        }

        public String getErr_cert_expired()
        {
            return err_cert_expired;
        }

        public void setErr_cert_expired(String value)
        {
            this.err_cert_expired = value;
        }

        public String getErr_count()
        {
            return err_count;
        }

        public void setErr_count(String value)
        {
            this.err_count = value;
        }

        public String getWarn_ej_full()
        {
            return warn_ej_full;
        }

        public void setWarn_ej_full(String value)
        {
            this.warn_ej_full = value;
        }

        public String getWarn_fm_full()
        {
            return warn_fm_full;
        }

        public void setWarn_fm_full(String value)
        {
            this.warn_fm_full = value;
        }

        public String getWarn_hwinit_max()
        {
            return warn_hwinit_max;
        }

        public void setWarn_hwinit_max(String value)
        {
            this.warn_hwinit_max = value;
        }

        public String getWarn_cert_expired()
        {
            return warn_cert_expired;
        }

        public void setWarn_cert_expired(String value)
        {
            this.warn_cert_expired = value;
        }

        public String getWarn_count()
        {
            return warn_count;
        }

        public void setWarn_count(String value)
        {
            this.warn_count = value;
        }

        public String getWarn_hwinit_val()
        {
            return warn_hwinit_val;
        }

        public void setWarn_hwinit_val(String value)
        {
            this.warn_hwinit_val = value;
        }

        public String getWarn_fm_full_val()
        {
            return warn_fm_full_val;
        }

        public void setWarn_fm_full_val(String value)
        {
            this.warn_fm_full_val = value;
        }

        public String getWarn_ej_full_val()
        {
            return warn_ej_full_val;
        }

        public void setWarn_ej_full_val(String value)
        {
            this.warn_ej_full_val = value;
        }

        public String getErr_fm_status()
        {
            return err_fm_status;
        }

        public void setErr_fm_status(String value)
        {
            this.err_fm_status = value;
        }

        public String getFm_status_val()
        {
            return fm_status_val;
        }

        public void setFm_status_val(String value)
        {
            this.fm_status_val = value;
        }

        /// <summary>
        /// callServerPrinterSer puts this value into the request URL's serialNumber parameter.
        /// </summary>
        public String getSerial_number()
        {
            return serial_number;
        }

        public void setSerial_number(String value)
        {
            this.serial_number = value;
        }

        /// <summary>
        /// Returns "" for printer models without a branch in the constructor.
        /// </summary>
        public String getRegistry_id()
        {
            return registry_id;
        }

        public void setRegistry_id(String value)
        {
            this.registry_id = value;
        }

        /// <summary>
        /// callServerPrinterSer strips the dots from this value to build the fwVersion URL
        /// parameter.
        /// </summary>
        public String getFw_rel()
        {
            return fw_rel;
        }

        public void setFw_rel(String value)
        {
            this.fw_rel = value;
        }

        public String getFw_rel_label()
        {
            return fw_rel_label;
        }

        public void setFw_rel_label(String value)
        {
            this.fw_rel_label = value;
        }

        public String getRetailer_id()
        {
            return retailer_id;
        }

        public void setRetailer_id(String value)
        {
            this.retailer_id = value;
        }

        public String getRetailer_info()
        {
            return retailer_info;
        }

        public void setRetailer_info(String value)
        {
            this.retailer_info = value;
        }

        public String getRetailer_code()
        {
            return retailer_code;
        }

        public void setRetailer_code(String value)
        {
            this.retailer_code = value;
        }

        public String getRetailer_description()
        {
            return retailer_description;
        }

        public void setRetailer_description(String value)
        {
            this.retailer_description = value;
        }

        public String getRetailer_cap()
        {
            return retailer_cap;
        }

        public void setRetailer_cap(String value)
        {
            this.retailer_cap = value;
        }

        public String getRetailer_country()
        {
            return retailer_country;
        }

        public void setRetailer_country(String value)
        {
            this.retailer_country = value;
        }

        /// <summary>
        /// Returns the model default unless a master_id| status line overwrote it.
        /// </summary>
        public String getMaster_id()
        {
            return master_id;
        }

        public void setMaster_id(String value)
        {
            this.master_id = value;
        }

        public string getrt_status()
        {
            return rt_status;
        }

        public void setrt_status(string value)
        {
            this.rt_status = value;
        }

        public string getfw_class_law()
        {
            return fw_class_law;
        }

        public void setfw_class_law(string value)
        {
            this.fw_class_law = value;
        }

        public string getfw_class_bypass_law()
        {
            return fw_class_bypass_law;
        }

        public void setfw_class_bypass_law(string value)
        {
            this.fw_class_bypass_law = value;
        }

        /// <summary>
        /// Returns the value after the constructor's "0" substitution, not necessarily what the
        /// printer reported.
        /// </summary>
        public string getz_count()
        {
            return z_count;
        }

        public void setz_count(string value)
        {
            this.z_count = value;
        }

        public string getej_freeMB()
        {
            return ej_freeMB;
        }

        public void setej_freeMB(string value)
        {
            this.ej_freeMB = value;
        }

        public string getej_sizeMB()
        {
            return ej_sizeMB;
        }

        public void setej_sizeMB(string value)
        {
            this.ej_sizeMB = value;
        }

        public string getis_test_environment()
        {
            return is_test_environment;
        }

        public void setis_test_environment(string value)
        {
            this.is_test_environment = value;
        }

        public string getclo_pending()
        {
            return clo_pending;
        }

        public void setclo_pending(string value)
        {
            this.clo_pending = value;
        }

        public string getclo_discarded()
        {
            return clo_discarded;
        }

        public void setclo_discarded(string value)
        {
            this.clo_discarded = value;
        }

        public string getn_tkt_today()
        {
            return n_tkt_today;
        }

        public void setn_tkt_today(string value)
        {
            this.n_tkt_today = value;
        }

        public string getn_ej_records()
        {
            return n_ej_records;
        }

        public void setn_ej_records(string value)
        {
            this.n_ej_records = value;
        }

        public string getn_tkt_last_clo()
        {
            return n_tkt_last_clo;
        }

        public void setn_tkt_last_clo(string value)
        {
            this.n_tkt_last_clo = value;
        }

        public string getn_ej()
        {
            return n_ej;
        }

        public void setn_ej(string value)
        {
            this.n_ej = value;
        }

        public string getlast_clo_time()
        {
            return last_clo_time;
        }

        public void setlast_clo_time(string value)
        {
            this.last_clo_time = value;
        }

        public string getcert_exp_date()
        {
            return cert_exp_date;
        }

        public void setcert_exp_date(string value)
        {
            this.cert_exp_date = value;
        }

        public string geten_lottery()
        {
            return en_lottery;
        }

        public void seten_lottery(string value)
        {
            this.en_lottery = value;
        }

        public string getnDoc_TOT_lottery()
        {
            return nDoc_TOT_lottery;
        }

        public void setnDoc_TOT_lottery(string value)
        {
            this.nDoc_TOT_lottery = value;
        }

        public string getnDoc_PD_lottery()
        {
            return nDoc_PD_lottery;
        }

        public void setnDoc_PD_lottery(string Value)
        {
            this.nDoc_PD_lottery = Value;
        }

        public string getej_line_max()
        {
            return ej_line_max;
        }

        public void setej_line_max(string Value)
        {
            this.ej_line_max = Value;
        }

        public string getej_line_rem()
        {
            return ej_line_rem;
        }

        public void setej_line_rem(string Value)
        {
            this.ej_line_rem = Value;
        }

        public string getbatt_ram()
        {
            return batt_ram;
        }

        public void setbatt_ram(string Value)
        {
            this.batt_ram = Value;
        }

        public string getvp_last_date()
        {
            return vp_last_date;
        }

        public void setvp_last_date(string Value)
        {
            this.vp_last_date = Value;
        }

        public string getfm_clo_max()
        {
            return fm_clo_max;
        }

        public void setfm_clo_max(string Value)
        {
            this.fm_clo_max = Value;
        }

        public string getlast_in_service_date()
        {
            return last_in_service_date;
        }

        public void setlast_in_service_date(string Value)
        {
            this.last_in_service_date = Value;
        }

        public string getver_telematica()
        {
            return ver_telematica;
        }

        public void setver_telematica(string Value)
        {
            this.ver_telematica = Value;
        }

        public string getin_ventilazione()
        {
            return in_ventilazione;
        }

        public void setin_ventilazione(string Value)
        {
            this.in_ventilazione = Value;
        }

        public string geten_arrotondamento()
        {
            return en_arrotondamento;
        }

        public void seten_arrotondamento(string Value)
        {
            this.en_arrotondamento = Value;
        }

        public string geten_sanita()
        {
            return en_sanita;
        }

        /// <summary>
        /// Overrides the value the constructor derived from the SelectedAgency preference.
        /// </summary>
        public void seten_sanita(string Value)
        {
            this.en_sanita = Value;
        }

        public string getfisc_date()
        {
            return fisc_date;
        }

        public void setfisc_date(string Value)
        {
            this.fisc_date = Value;
        }
    }
}
