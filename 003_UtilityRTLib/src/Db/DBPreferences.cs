namespace UtilityRTLib.Db
{
    /// <summary>
    /// Keys of the Preferences table.
    /// </summary>
    public static class DBPreferences
    {
        public const string DllCloseTicket = "DllCloseTicket";
        public const string SelectedAgency = "SelectedAgency";
    }
}
