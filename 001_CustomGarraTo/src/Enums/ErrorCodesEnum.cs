namespace Custom.GarraTo.Enums
{
    /// <summary>
    /// Result codes of the GarraTo methods, as int constants; the numbers are those of
    /// ErrorListEnum with the same meaning, which UtilityRTLib's Errors.getErrorDesc describes.
    /// </summary>
    public static class ErrorCodesEnum
    {
        public const int NO_ERROR = (int)ErrorListEnum.OPERATION_OK;
        public const int ERROR_OPENSERIAL_ALREADYOPENECLOSE = (int)ErrorListEnum.SERIAL_PORT_ALREADY_OPENED;
        public const int ERROR_OPENETH_ALREADYOPENECLOSE = (int)ErrorListEnum.ETH_PORT_ALREADY_OPENED;
        public const int ERROR_OPENUSB_ALREADYOPENECLOSE = (int)ErrorListEnum.USB_PORT_ALREADY_OPENED;
        public const int ERROR_CHANNELNOTINIT = (int)ErrorListEnum.PORT_NOT_OPENED;
        public const int ERROR_CONNECTION = (int)ErrorListEnum.OPERATION_NOT_OK;
        public const int ERROR_TIMEOUTRECEPTION = (int)ErrorListEnum.TIMEOUT;
    }
}
