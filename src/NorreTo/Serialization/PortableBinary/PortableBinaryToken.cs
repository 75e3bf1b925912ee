/*
 * Negative Int32 marker values for the portable binary format, covering object and array bounds,
 * null, true and false; all seven are distinct.
 */
using System;

namespace NorreTo.Serialization.PortableBinary
{
    static class PortableBinaryToken
    {
        internal const Int32 StartObjectToken = -60;
        internal const Int32 EndObjectToken = -62;
        internal const Int32 StartArrayToken = -28;
        internal const Int32 EndArrayToken = -30;
        internal const Int32 NullValueToken = -63;
        internal const Int32 TrueValueToken = -53;
        internal const Int32 FalseValueToken = -39;
    }
}
