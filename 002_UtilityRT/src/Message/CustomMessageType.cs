namespace UtilityRT.Message
{
    /// <summary>
    /// Names some pages give to the type passed to CustomMessage.Show: the error icon or the
    /// warning icon.
    /// </summary>
    public static class CustomMessageType
    {
        public const int ERROR = CustomMessage.ERROR;
        public const int Error = CustomMessage.ERROR;
        public const int INFORMATION = CustomMessage.WARNING;
        public const int Info = CustomMessage.WARNING;
    }

    /// <summary>
    /// Passed as (int) for the type of CustomMessage.Show: OK gives the error icon, OKCancel the
    /// warning icon.
    /// </summary>
    public enum CustomMessageButtons
    {
        OK = 0,
        OKCancel = 1
    }
}
