/*
 * Node that gathers other nodes, resolves a string and reports whether it is empty.
 */
using XmlModel;

namespace XmlSelection
{
	internal interface IXmlNodeCollection : IXmlNode
	{
		void Append(IXmlNode p0);

		string Resolve(string p0);
		
		bool IsEmpty
		{
			get;
		}
	}
}
