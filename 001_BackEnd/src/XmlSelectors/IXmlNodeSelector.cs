/*
 * Node that looks up other nodes by string arguments. The single-result lookups and the two Insert
 * methods return an IXmlNode. Select, SelectWithin and Selection return an IXmlNodeCollection,
 * which a caller can test with IsEmpty before use.
 */
using System.Runtime.CompilerServices;
using XmlModel;
using XmlSelection;

namespace XmlSelectors
{
	internal interface IXmlNodeSelector : IXmlNode
	{
		IXmlNode Node(string p0);
		IXmlNode Element(string p0);
		IXmlNode Item(string p0);
		IXmlNode Branch(string p0);
		IXmlNode Leaf(string p0);
		IXmlNode Locate(string p0, string p1, string p2);
		IXmlNode LocateWithFilter(string p0, string p1, string p2, string p3);
		IXmlNode LocateByName(string p0, string p1);
		IXmlNodeCollection Select(string p0);
		IXmlNodeCollection SelectWithin(string p0, string p1);
		IXmlNode Insert(string p0, string p1);
		IXmlNode InsertWith(string p0, string p1, string p2);
		[SpecialName]
		IXmlNodeCollection Selection();
	}
}
