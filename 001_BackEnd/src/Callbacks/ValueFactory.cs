using BackEnd.GalvovelNewtonsoft.Json.Shims;

namespace Callbacks
{
	/// <summary>
	/// Takes no arguments, so each call produces a fresh value of TReturn.
	/// </summary>
	[Preserve]
	internal delegate TReturn ValueFactory<TReturn>();
}
