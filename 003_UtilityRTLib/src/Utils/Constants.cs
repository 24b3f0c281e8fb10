/*
 * Holds one shared value, HTTP 409 Conflict, as a named constant.
 */
namespace UtilityRTLib.Utils
{
    public static class Constants
    {
        public const int HTTP_RESPONSE_CONFLICT = 409;
    }
}
