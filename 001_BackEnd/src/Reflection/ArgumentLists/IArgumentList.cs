/*
 * Declares a key-indexable sequence of elements, each constrained to IElement.
 */
namespace Reflection.ArgumentLists
{
	[sn1Dl1oc2mmpFnc8FCf.MetadataAttribute]
	internal interface IArgumentList<TElement> : System.Collections.Generic.IEnumerable<TElement>, System.Collections.IEnumerable where TElement : Reflection.Elements.IElement
	{
		/// <summary>
		/// The result is widened to IElement lists, whatever TElement is.
		/// </summary>
		IArgumentList<Reflection.Elements.IElement> this[object key]
		{
			get;
		}

	}
}
