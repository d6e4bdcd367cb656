/*
 * Kinds of JSON container, with None as 0 and therefore the default value.
 */
using BackEnd.GalvovelNewtonsoft.Json.Shims;

#pragma warning disable 1591

namespace JsonTokens
{
    [Preserve]
    internal enum JsonContainerType
    {
        None,
        Object,
        Array,
        Constructor
    }
}
