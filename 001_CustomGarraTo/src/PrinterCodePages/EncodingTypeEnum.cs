namespace Custom.GarraTo.PrinterCodePages
{
    /// <summary>
    /// Elenco degli encoding disponibili
    /// </summary>
    public enum EncodingTypeEnum
    {
        /// <summary>
        /// The CP members' values equal their code page numbers, so casting to int yields that
        /// number. Standard and EstEurope use 1 and 2, which are not code page numbers.
        /// </summary>
        Standard = 1,            // Standard 16 bit code array (space between characters)
        EstEurope = 2,           // Eastern european languages
        CP866 = 866,             // Cyrillic reference 866 (Cyrillic alphabet)
        CP1250 = 1250,           // Eastern european languages
        CP1252 = 1252,           // Western european languages
        CP1253 = 1253,           // Greek languages
        CP9999 = 9999            // User defined character codes 
    }
}
