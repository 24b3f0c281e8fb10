namespace UtilityRTLib.Enum
{
    /// <summary>
    /// Where a request goes: the production or test servers, the sandbox of the tax agency, or no
    /// server at all (nothing/NONE).
    /// </summary>
    public enum EnvironmentEnum
    {
        nothing = 0,
        NONE = 1,
        Production = 2,
        TEST = 3,
        ENVIRONMENT_DAEMON_RT = 4,
        SERVER_SANDBOX = 5,
        CONFIGUREZWAITZ = 6
    }
}
