/*
 * Bit flags that combine with |; for example, EMAIL | PICTURE is 3, and DEFAULT (0) sets none.
 */
using System;

namespace Beltato.Backend.Connector.External
{
    [Flags]
    public enum FacebookDataType
    {
        DEFAULT = 0,
        EMAIL = 1,
        PICTURE = 2
    }
}
