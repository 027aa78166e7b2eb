// Stand-in for org.xml.sax of the Android host: the reader handed to Html tag handlers.
namespace Org.Xml.Sax
{
	public interface IXMLReader
	{
	}
}
