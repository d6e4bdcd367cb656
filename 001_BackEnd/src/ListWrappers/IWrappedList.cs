/*
 * Non-generic list contract that also exposes its underlying collection as a plain object.
 */
using BackEnd.GalvovelNewtonsoft.Json.Shims;
using System.Collections;
using System.Collections.Generic;

namespace ListWrappers
{
    [Preserve]
    internal interface IWrappedList : IList, ICollection, IEnumerable
    {
        object UnderlyingCollection { get; }
    }
}
