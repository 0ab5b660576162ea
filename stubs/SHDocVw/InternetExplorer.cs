// Stand-in for SHDocVw's InternetExplorer class and its IWebBrowser base interface. Internet Explorer
// (a host program) is not to be had here: creating the browser fails the way COM fails for a class
// that is not registered, so callers take their "could not launch" path.
using System;
using System.Runtime.InteropServices;

namespace SHDocVw
{
	[ComImport, Guid("EAB22AC1-30C1-11CF-A7EB-0000C05BAE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IWebBrowser
	{
	}

	public class InternetExplorer : IWebBrowserApp
	{
		const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

		public InternetExplorer()
		{
			throw new COMException("Internet Explorer is not available on this machine.", REGDB_E_CLASSNOTREG);
		}

		public bool Visible { get; set; }
		public string Name { get { return "Internet Explorer"; } }
		public tagREADYSTATE ReadyState { get; private set; }
		public mshtml.HTMLDocument Document { get; private set; }

		public void Navigate(string URL)
		{
			object empty = null;
			Navigate(URL, ref empty, ref empty, ref empty, ref empty);
		}
		public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			ReadyState = tagREADYSTATE.READYSTATE_LOADING;
		}
		public void Quit() { Visible = false; }
	}
}
