using System.Collections;
using BackEnd.GalvovelNewtonsoft.Json.Shims;

namespace CollectionWrappers
{
	[Preserve]
	internal interface ICollectionWrapper : IList, ICollection, IEnumerable
	{
		/// <summary>
		/// Exposes the wrapped collection itself, alongside the non-generic IList view.
		/// </summary>
		object UnderlyingCollection { get; }
	}
}
