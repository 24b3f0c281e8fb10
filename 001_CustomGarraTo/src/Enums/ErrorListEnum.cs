/*
 * Numbered result codes: zero for success, a 1xx group for port, logging and device-answer states,
 * and a 2xx group for general operation, device and parameter failures.
 */
using System;

namespace Custom.GarraTo.Enums
{
    /// <summary>
    /// Enum di elenco di risultati di ritorno delle funzioni
    /// </summary>
    public enum ErrorListEnum
    {
        /// <summary>
        /// The only code below 101, so success is the single zero value.
        /// </summary>
        OPERATION_OK = 0,
        SERIAL_PORT_ALREADY_OPENED = 101,
        ETH_PORT_ALREADY_OPENED = 102,
        USB_PORT_ALREADY_OPENED=103,
        UNABLE_TO_SEND_LOG_STRING = 104,
        NO_ANSWER_FROM_DEVICE = 105,
        PORT_NOT_OPENED = 106,
        OPERATION_NOT_OK = 201,
        DEVICE_NOT_PLUGGED = 202,
        TIMEOUT = 203,
        WRONG_PARAMETER_VALUE=204,
        OBJECT_NULL=205,
        DEVICE_CLOSE=206,
        LOG_DISABLE=207
    };
}
