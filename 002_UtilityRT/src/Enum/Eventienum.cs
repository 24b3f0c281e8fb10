/*
 * Declares an enum with three named values and no other logic.
 */
using System;

namespace UtilityRT.Enum
{
    public enum EventiEnum
    {
        FUORI_SERVIZIO, DISATTIVAZIONE,DISMISSIONE
    }
}
