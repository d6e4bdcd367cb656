// Stand-in for the maker's XmlCompiler library (not to be had): the byte order of packed files.
namespace XmlCompiler
{
	public enum Endianness { Little, Big }
}
