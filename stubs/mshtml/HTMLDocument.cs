// Stand-in for the MSHTML interop types: an HTML document and the element interfaces used to find a
// page's text area and fill it.
using System.Collections;

namespace mshtml
{
	public interface IHTMLElement { }

	public interface IHTMLTextAreaElement
	{
		string value { get; set; }
	}

	public interface IHTMLElementCollection : IEnumerable
	{
		int length { get; }
	}

	public interface HTMLDocument
	{
		IHTMLElementCollection getElementsByName(string v);
		IHTMLElement getElementById(string v);
	}
}
