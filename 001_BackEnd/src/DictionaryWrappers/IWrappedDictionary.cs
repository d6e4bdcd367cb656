/*
 * Non-generic dictionary contract that also returns an underlying dictionary object for code
 * needing that instance.
 */
using BackEnd.GalvovelNewtonsoft.Json.Shims;
using System.Collections;
using System.Collections.Generic;

namespace DictionaryWrappers
{
    [Preserve]
    internal interface IWrappedDictionary : IDictionary, ICollection, IEnumerable
    {
        object UnderlyingDictionary { get; }
    }
}
