/*
 * Models one technician activity as a code and a description, plus the technician, laboratory,
 * firmware and description-required data, each read and written through a get/set pair.
 * getTechActivity builds new objects on every call, so a caller may change the ones it gets
 * without affecting any other caller's list.
 */
using System.Collections.Generic;
using System.Reflection;

namespace UtilityRTLib.Utils
{
    /// <summary>
    /// A technician activity reported with the daily totals (the InterventoTecnico block):
    /// [0] manual intervention, [5] firmware update (totals version 6), [6] firmware update with
    /// software version and release date (totals version 7).
    /// </summary>
    [Obfuscation(Feature = "preserve-identity")]
    public class AETechActivity
    {
        /// <summary>
        /// The constructor sets the code and the description; the other fields start empty or false
        /// and change only through their setters.
        /// </summary>
        private string code;
        private string cfTecnico = "";
        private string pivaLaboratorio = "";
        private string description = "";
        private string swVers = "";
        private string dRelease = "";
        private bool userDescriptionRequired = false;

        public AETechActivity(string code, string description)
        {
            this.code = code;
            this.description = description;
        }

        /// <summary>
        /// A fresh list of the activities, by index.
        /// </summary>
        public static List<AETechActivity> getTechActivity()
        {
            // There are seven entries, at indices 0 to 6. Codes run from "1" to "6", with "6" at
            // both index 5 and index 6, so only the index tells the two firmware-update entries
            // apart.
            return new List<AETechActivity>
            {
                new AETechActivity("1", "Intervento tecnico"),
                new AETechActivity("2", "Verificazione periodica"),
                new AETechActivity("3", "Riparazione"),
                new AETechActivity("4", "Sostituzione memoria"),
                new AETechActivity("5", "Disattivazione"),
                new AETechActivity("6", "Aggiornamento firmware"),
                new AETechActivity("6", "Aggiornamento firmware")
            };
        }

        public string getCode() { return code; }
        public void setCode(string value) { code = value; }
        public string getCFTecnico() { return cfTecnico; }
        public void setCFTecnico(string value) { cfTecnico = value; }
        public string getPIVALaboratorio() { return pivaLaboratorio; }
        public void setPIVALaboratorio(string value) { pivaLaboratorio = value; }
        public string getDescription() { return description; }
        public void setDescription(string value) { description = value; }
        public string getSwVers() { return swVers; }
        public void setSwVers(string value) { swVers = value; }
        public string getdRelease() { return dRelease; }
        public void setdRelease(string value) { dRelease = value; }
        public bool getUserDescriptionRequired() { return userDescriptionRequired; }
        public void setUserDescriptionRequired(bool value) { userDescriptionRequired = value; }
    }
}
