/*
 * Contract for an XML node: its type, name, prefix, attached data, parent, attribute and child
 * lists, a settable Value, and AppendChild. Attributes come back as IXmlNode, so attributes and
 * children share one node type.
 */
using System.Runtime.CompilerServices;
using System.Xml;

namespace XmlModel
{
	internal interface IXmlNode
	{
		[SpecialName]
		XmlNodeType NodeType();

		[SpecialName]
		string Name();

		[SpecialName]
		System.Collections.Generic.List<IXmlNode> Attributes();

		[SpecialName]
		System.Collections.Generic.List<IXmlNode> Children();

		[SpecialName]
		IXmlNode Parent();

		string Value
		{
			get;
			set;
		}

		IXmlNode AppendChild(IXmlNode p0);

		[SpecialName]
		string Prefix();
		
		[SpecialName]
		object Data();
	}

}
