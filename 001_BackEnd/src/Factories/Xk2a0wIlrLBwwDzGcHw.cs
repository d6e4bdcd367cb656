/*
 * Parameterless delegate that returns a value of type T.
 */
using BackEnd.GalvovelNewtonsoft.Json.Shims;

namespace Factories
{
    [Preserve]
    internal delegate T Factory<T>();
}
