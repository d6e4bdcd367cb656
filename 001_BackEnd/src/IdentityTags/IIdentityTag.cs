/*
 * XML node contract adding an identifier, a label and a tag; only the identifier and label have
 * setters.
 */
using System.Runtime.CompilerServices;

namespace IdentityTags
{
	internal interface IIdentityTag : XmlModel.IXmlNode
	{
		[SpecialName]
		string Identifier();
		
		[SpecialName]
		string Label();
		
		[SpecialName]
		void SetIdentifier(string p0);
		
		[SpecialName]
		string Tag();
		
		[SpecialName]
		void SetLabel(string p0);
	}
}
