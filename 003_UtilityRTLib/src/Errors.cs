/*
 * Holds the texts for error conditions: public static strings that callers can read or reassign,
 * plus a lookup that turns numeric error codes into descriptions. The lookup matches a fixed set
 * of codes to fixed texts and gives a generic message for any other code. It stores each result in
 * a shared static field before returning it, so all members are used without an instance.
 */
using System.Reflection;

namespace UtilityRTLib
{
    [Obfuscation(Feature = "preserve-identity")]
    public class Errors
    {
        /// <summary>
        /// Written by every getErrorDesc call and kept afterwards, so it holds the description of
        /// the most recent lookup until the next call replaces it.
        /// </summary>
        private static string errorDescription;
        /// <summary>
        /// These fields are public, static and not readonly, so any caller can replace a message at
        /// run time and every later reader will see the new text.
        /// </summary>
        public static string printerConnectionError = "Errore di connessione della stampante";
        public static string PrinterStatusInvalidForOp = "Stato non valido per la operazione richiesta";

        public static string SystemStoreKeysError = "";

        public static string PrinterErrorFMClear = "Errore memoria stampante (FM C)";
        public static string PrinterErrorFMWrite = "Errore memoria stampante (FM W)";
        public static string FileCertError = "Errore di lettura da file";

        //VARIE
        public static string error_input_parameter = "Errore parametri di input";
        public static string error_cf_invalid = "Codice fiscale non valido";
        public static string error_piva_invalid = "Partita IVA non valida";
        public static string error_cert = "Errore certificati";
        public static string error_read_cert = "Errore lettura chaivi/certificati";

        public static string err_census_1 = "Censimento non possibile";
        public static string err_census_2 = "Migrazione Telematica non possibile";

        /// <summary>
        /// Returns a human readable error description based upon the provided error code.
        /// </summary>
        /// <param name="errorCode"> the error code issued</param>
        /// <returns> the string description for the error code issued</returns>
        public static string getErrorDesc(int errorCode)
        {
            // Only the listed codes match exactly, and there are no ranges; for example 102 lies
            // between 101 and 104 but has no case, so it falls to the default.
            switch (errorCode)
            {
                // Zero is the only code here that reports success.
                case 0:
                    errorDescription = "Operation Ok";
                    break;

                case 12:
                    errorDescription = "Dati non Congruenti";
                    break;
                
                case 59:
                    errorDescription = "Fiscalizzazione non possibile";
                    break;

                case 99:
                    errorDescription = "Errore ECR";
                    break;

                case 101:
                    errorDescription = "Serial port already opened";
                    break;

                case 104:
                    errorDescription = "Unable to send log string";
                    break;

                case 105:
                    errorDescription = "No answer from device";
                    break;

                case 106:
                    errorDescription = "Port not opened";
                    break;

                case 201:
                    errorDescription = "Operation not Ok";
                    break;

                case 202:
                    errorDescription = "Device not plugged";
                    break;

                case 203:
                    errorDescription = "Timeout";
                    break;

                case 204:
                    errorDescription = "Wrong parameter value";
                    break;

                case 205:
                    errorDescription = "Objet null";
                    break;

                case 206:
                    errorDescription = "Device close";
                    break;

                case 207:
                    errorDescription = "Log disable";
                    break;

                // Covers every unlisted value, including negative codes, so the method never
                // returns null.
                default:
                    errorDescription = "Generic Error";
                    break;
            }

            // Returns the value just assigned in the switch, since every branch, default included,
            // sets the field before breaking.
            return errorDescription;
        }
    }
}
