/*
 * Delegate that takes a target and any number of arguments and returns a TValue.
 */
using BackEnd.GalvovelNewtonsoft.Json.Shims;
using System.Reflection;

namespace Delegates
{
    [Preserve]
    internal delegate TValue MethodInvoker<TObject, TValue>(TObject target, params object[] args);
}
