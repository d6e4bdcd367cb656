/*
 * Node view giving namespace URI, local name, text and a second prefix separate from the inherited
 * Prefix.
 */
using System.Runtime.CompilerServices;
using XmlModel;

namespace XmlTextAccessors
{
	internal interface IXmlTextAccessor : IXmlNode
	{
		[SpecialName]
		string Prefix2();

		[SpecialName]
		string NamespaceUri();

		[SpecialName]
		string LocalName();

		[SpecialName]
		string Text();
	}

}
