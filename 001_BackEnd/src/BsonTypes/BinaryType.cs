/*
 * Names two legacy BSON binary subtypes as byte values 2 and 3, both marked obsolete.
 */
using System;

#pragma warning disable 1591, 1573, 1574, 693, 659

namespace BsonTypes
{
    [BackEnd.GalvovelNewtonsoft.Json.Shims.Preserve]
    internal enum BinaryType : byte
    {
        [Obsolete("This type has been deprecated in the BSON specification. Use Binary instead.")]
        OldBinary = 2,
        [Obsolete("This type has been deprecated in the BSON specification. Use Uuid instead.")]
        OldUuid = 3,
    }

}
