/*
 * Hosts a Mascot server's HTML search form inside a WPF dialog through a Windows Forms WebBrowser.
 * It fills the form from the active project's search preferences and reads the submitted values
 * into SearchOptions instead of letting the browser post them. Control runs from a constructor to
 * msInitialise, then DoShowDialog (login, then modal show). When the browser becomes visible,
 * doNavigate loads the URL built by prepareURL once. Each DocumentCompleted runs prepareSearchForm
 * and attaches the Navigating handler, which intercepts the submit, runs verifyForm and
 * captureForm, and closes the dialog with DialogResult true. Dialog width and height are persisted
 * per form type through this class's own PropertyChanged event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using quasanix.msparser;
using quasanix.msquantlib;
using Microsoft.DwayneNeed.Interop;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier.gui.Lib;
using quasanix.purifier_api.Utils;
using System.Windows.Forms;
using PurifierApiExtensionMethods;
using ListBox = System.Windows.Controls.ListBox;
using Level_e = quasanix.msparser.ms_loggingmonitor.Level_e;
using Source_e = quasanix.msparser.ms_loggingmonitor.Source_e;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace quasanix.purifier.gui.Dialogs
{
	/// <summary>
	/// SubmitSearchDlg is used to submit a query to Mascot for searching.
	/// </summary>
	public partial class SubmitMascotSearchDlg : Window, INotifyPropertyChanged, IDisposable
	{
		#region Construction.

		/// <summary>
		/// The member name is appended verbatim after SEARCH= in prepareURL, and it also chooses
		/// which registry keys hold the dialog size.
		/// </summary>
		public enum SearchFormType_e
		{
			MIS,
			PMF,
			SQ
		}
		/// <summary>
		/// A change is raised only when the value differs, and each raise makes
		/// submitMascotSearchDlg_PropertyChanged write the new width to the registry; assigning the
		/// current value writes nothing.
		/// </summary>
		public int DialogWidth
		{
			get { return width_; }
			set
			{
				if(width_ != value)
				{
					width_ = value;
					raisePropertyChanged("DialogWidth");
				}
			}
		}
		/// <summary>
		/// Follows the same rule as DialogWidth, so the registry is written only when the height
		/// actually changes.
		/// </summary>
		public int DialogHeight
		{
			get { return height_; }
			set
			{
				if (height_ != value)
				{
					height_ = value;
					raisePropertyChanged("DialogHeight");
				}
			}
		}
		private IPurifierGUIApplication parent_;  
		private Microsoft.DwayneNeed.Interop.AirspaceDecorator asd_;
		private System.Windows.Forms.Integration.WindowsFormsHost wfh_;
		private System.Windows.Forms.WebBrowser browser_;
		/// <summary>
		/// Set by doNavigate after the first navigation succeeds, so later visibility changes do
		/// not reload the form; it stays false if building the URL or navigating throws.
		/// </summary>
		private bool navigated = false;
		/// <summary>
		/// Backing store for SearchOptions, created on first access.
		/// </summary>
		private Dictionary<string,string> searchOptions_;
		private SearchFormType_e formType_;
		private	string titleText_;
		private int width_;
		private int height_;
		/// <summary>
		/// When not blank, this overrides any COM value from the preferences in prepareSearchForm.
		/// </summary>
		private string com_;
		/// <summary>
		/// Used only by the SQ form, where prepareSearchForm turns each query into lines of the
		/// QUERYTAGS field.
		/// </summary>
		private IEnumerable<quasanix.purifier_api.denovo.MGFSequenceTagsQuery> tags_;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises a change only when the text differs; msInitialise and doNavigate both set it from
		/// the Mascot server host.
		/// </summary>
		public string TitleText
		{
			get { return titleText_; }
			set
			{
				if (titleText_ != value)
				{
					titleText_ = value;
					raisePropertyChanged("TitleText");
				}
			}
		}

		/// <summary>
		/// Constructor 
		/// Initializes SubmitMascotSearchDlg
		/// </summary>
        /// <param name="parent">Main PurifierM Window</param>
        public SubmitMascotSearchDlg(IPurifierGUIApplication parent,  SearchFormType_e  formType = SearchFormType_e.MIS, string com = null )
		{
			lockNavigate_ = new LockableValue<bool>(false);
			InitializeComponent();

			// Parenting to the main window keeps the modal dialog above it.
			this.Owner = parent.ApplicationMainWindow;
			quasanix.purifier.gui.Help.HelpProvider.SetHelpString(this, "Documents/Overview/Mascot_Search.htm");
            parent_ = parent;
            formType_ = formType;
			com_ = com;

			// This constructor stores no tags, so an SQ form built here only shows a warning and
			// then continues with tags_ left null.
			if(formType_ == SearchFormType_e.SQ)
			{
				// the constructor bust be used
				parent_.DisplayWarningMessage("Incorrect constructor used for sequence query search form");
			}

	        // A PMF search on a DIA project type only produces a warning; the dialog is still
	        // built.
	        if (formType == SearchFormType_e.PMF && parent.ActiveProjectManager.ProjectType == QuantlibProject.PRJ_TYPE.PT_DIA)
	        {
	            parent_.DisplayWarningMessage(ErrorMessagesGUI.WRN_PMF_IDM_SEARCH);
	        }
           
            // This must run after parent_ and formType_ are assigned, because it reads both for
            // the title and the size keys.
            msInitialise();
		}
		/// <summary>
		/// Guards doNavigate against re-entry. It is true only while a navigation call is in
		/// progress, and queued navigate actions skip their work while it is set.
		/// </summary>
		private LockableValue<bool> lockNavigate_ = new LockableValue<bool>(false);
        /// <summary>
        /// Always builds the SQ form. The tags are kept for prepareSearchForm, which writes them
        /// into the QUERYTAGS field.
        /// </summary>
        public SubmitMascotSearchDlg( IPurifierGUIApplication parent, IEnumerable<quasanix.purifier_api.denovo.MGFSequenceTagsQuery> tags, string com=null )
		{
			InitializeComponent();

			this.Owner = parent.ApplicationMainWindow;
			quasanix.purifier.gui.Help.HelpProvider.SetHelpString(this, "Documents/Overview/Mascot_Search.htm");
            parent_ = parent;
            formType_ = SearchFormType_e.SQ;
			com_ = com;
			tags_ = tags;

            msInitialise();
		}

        /// <summary>
        /// Adds the browser host to dock_ and subscribes the size-persisting handler before
        /// assigning the size. Because width_ and height_ start at 0, the values read here always
        /// count as changes and are written back. Example: with no stored PMF entry, 740 and 720
        /// are read and then saved under the PMF keys.
        /// </summary>
        private void msInitialise()
        {
            // Set title text
            TitleText = string.Format(quasanix.purifier.gui.resources.Purifier.TXT_MASCOT_SEARCH_WINDOW_TITLE, parent_.ActiveProjectManager.MascotServer.Host);

            dock_.Children.Add(WFH);

            PropertyChanged += submitMascotSearchDlg_PropertyChanged;

            // The key is chosen by form type: MIS, then PMF, otherwise SQ. The default width is
            // 740 and the default height is 720.
            int width = RegistryHelper.ReadInt("Settings",formType_ == SearchFormType_e.MIS ? PurifierGUISettings.SettingKeys_e.WidthMIS.GetRegistryKey() : formType_ == SearchFormType_e.PMF ? PurifierGUISettings.SettingKeys_e.WidthPMF.GetRegistryKey() : PurifierGUISettings.SettingKeys_e.WidthSQ.GetRegistryKey(), 740);
            int height = RegistryHelper.ReadInt("Settings",formType_ == SearchFormType_e.MIS ? PurifierGUISettings.SettingKeys_e.HeightMIS.GetRegistryKey() : formType_ == SearchFormType_e.PMF ? PurifierGUISettings.SettingKeys_e.HeightPMF.GetRegistryKey() : PurifierGUISettings.SettingKeys_e.HeightSQ.GetRegistryKey(), 720);
            DialogHeight = height;
            DialogWidth = width;
        }
		/// <summary>
		/// Runs under a busy lock. It shows the charge-state warning except for PMF forms or tag
		/// searches, and creates a server login if there is no connection. It then logs in the
		/// connection again and checks ErrorCode. On an error the user is offered the external
		/// servers dialog; declining returns false without showing anything. Only when login
		/// succeeds is initialised set and the dialog shown modally.
		/// </summary>
		public bool? DoShowDialog(bool tagSearch = false)
		{
			using ( new ApplicationBusyLock() )
			{
				if (formType_ != SearchFormType_e.PMF && !tagSearch)
				{
					parent_.ActiveProjectDocument.DisplayChargeStateWarning();
				}

				if(parent_.ActiveProjectManager.MascotServer.Connection == null)
				{
					using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
					{
						using (new WaitCursor(PurifierGUISettings.PurifierApplication))
						{
							parent_.ActiveProjectManager.MascotServer.Login();
						}
					}
				}

				using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
				{
					using (var waitCursor = new WaitCursor(PurifierGUISettings.PurifierApplication))
					{
						parent_.ActiveProjectDocument.ProjectManager.MascotServer.Connection.Login();

						if (parent_.ActiveProjectDocument.ProjectManager.MascotServer.Connection.ErrorCode != 0)
						{
							if (GUIUtils.DisplayYesNoMessage(string.Format(Purifier.IDS_MASCOT_SERVER_UNAVAILABLE, parent_.ActiveProjectManager.MascotServer.Host), true) != MessageBoxResult.Yes)
							{
								return false;
							}

							// The wait cursor is paused while the user works in the external
							// servers dialog and resumed right after it.
							waitCursor.PauseWait();

						    PurifierApiGUIHelper.HandleExternalServersDialog(PurifierGUISettings.PurifierApplication, false);

							if (parent_.ActiveProjectManager.MascotServer.Connection == null)
							{
								parent_.ActiveProjectManager.MascotServer.Login();
							}

							waitCursor.UnpauseWait();

							// Shows the failure if the error persists or the login result is
							// anything other than QR_OK; the dialog is then not shown.
							if (parent_.ActiveProjectManager.MascotServer.Connection.ErrorCode != 0 || parent_.ActiveProjectManager.MascotServer.Connection.LastLoginResultCode != ms_http_client.LoginResultCode.QR_OK
								)
							{
								parent_.DisplayWarningMessage(parent_.ActiveProjectManager.MascotServer.Connection.ErrorMessage);
								return false;
							}
						}
					}
				}

				// Must be set before showing, because browser__VisibleChanged ignores visibility
				// changes until this is true.
				initialised = true;

				return this.BusyShowDialog();
			}
		}

		#endregion
		/// <summary>
		/// Stays false until DoShowDialog passes the server checks, which blocks navigation
		/// triggered by any earlier visibility change.
		/// </summary>
		private bool initialised { get; set; }


		#region Properties

		/// <summary>
		/// Keys are the form field names; a multi-value SELECT is stored as a quoted CSV string.
		/// captureForm clears and refills it on each intercepted submit.
		/// </summary>
		public Dictionary<string, string> SearchOptions
		{
			get
			{
				if(searchOptions_ == null)
				{
					searchOptions_ = new Dictionary<string, string>();
				}
				return searchOptions_;
			}
		}

		
        
		public string CancelButtonText
		{
			get
			{
				return Purifier.TXT_CANCEL;
			}
		}

		/// <summary>
		/// Created on first access. The 200x200 size is only initial, since the host stretches it.
		/// The two event handlers are attached once, at creation.
		/// </summary>
		public System.Windows.Forms.WebBrowser Browser
		{
			get
			{
				if(browser_ == null)
				{
					browser_ = new System.Windows.Forms.WebBrowser();
					browser_.Width = 200;
					browser_.Height = 200;
					browser_.DocumentCompleted +=
						new WebBrowserDocumentCompletedEventHandler(this.browser__DocumentCompleted);

                    browser_.VisibleChanged += browser__VisibleChanged;
				}
				return browser_;
			}
		}
		/// <summary>
		/// Wraps Browser and stretches it in both directions; msInitialise places this host in
		/// dock_.
		/// </summary>
		public System.Windows.Forms.Integration.WindowsFormsHost WFH
		{
			get
			{
				if (wfh_ == null)
				{
					wfh_ = new WindowsFormsHost();
					wfh_.Child = Browser;
					wfh_.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
					wfh_.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

				}

				return wfh_;
			}
		}

    

		/// <summary>
		/// Built on first access around WFH. RedirectionVisibility is Always only when running in a
		/// remote session whose airspace mode is Never; otherwise it is Never. Input and output are
		/// redirected every 30 ms.
		/// </summary>
		public Microsoft.DwayneNeed.Interop.AirspaceDecorator AirspaceDecorator
		{
			get
			{
				if (asd_ == null)
				{
					asd_ = new AirspaceDecorator();

					asd_.AirspaceMode = AirspaceMode.Redirect;
					asd_.IsInputRedirectionEnabled = true;
					asd_.RedirectionVisibility = PurifierMainWindow.IsRemoteSession && PurifierGlobals.RemoteSessionAirspaceMode == global::RemoteDesktopAirspaceMode.Never ? Microsoft.DwayneNeed.Interop.RedirectionVisibility.Always : Microsoft.DwayneNeed.Interop.RedirectionVisibility.Never;
					asd_.OutputRedirectionPeriod = TimeSpan.FromMilliseconds(30);
					asd_.InputRedirectionPeriod = TimeSpan.FromMilliseconds(30);

					asd_.Content = WFH;

				}

				return asd_;
			}
		}

		#endregion

		/// <summary>
		/// Reacts only to this dialog's own size properties and writes the changed value under the
		/// key for the current form type; all other property names are ignored.
		/// </summary>
		private void submitMascotSearchDlg_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender == this && e.PropertyName == "DialogWidth")
			{
				RegistryHelper.WriteInt("Settings",
					formType_ == SearchFormType_e.MIS ? PurifierGUISettings.SettingKeys_e.WidthMIS.GetRegistryKey() :
						formType_ == SearchFormType_e.PMF ? PurifierGUISettings.SettingKeys_e.WidthPMF.GetRegistryKey() : PurifierGUISettings.SettingKeys_e.WidthSQ.GetRegistryKey()
						, DialogWidth);
			}
			else if (sender == this && e.PropertyName == "DialogHeight")
			{
				RegistryHelper.WriteInt("Settings",
					formType_ == SearchFormType_e.MIS ? PurifierGUISettings.SettingKeys_e.HeightMIS.GetRegistryKey() :
						formType_ == SearchFormType_e.PMF ? PurifierGUISettings.SettingKeys_e.HeightPMF.GetRegistryKey() : PurifierGUISettings.SettingKeys_e.HeightSQ.GetRegistryKey()
						, DialogHeight);
			}
		}

        /// <summary>
        /// Acts only once the browser is visible and DoShowDialog has set initialised. Navigation
        /// is queued on the dispatcher at Render priority rather than run inside the event, and the
        /// lock is checked when the queued action runs.
        /// </summary>
        private void browser__VisibleChanged(object sender, EventArgs e)
        {
            if (browser_.Visible && initialised)
            {
                Action navigate = () =>
                    {
		                if (!lockNavigate_.Value)
		                {
			                doNavigate();
		                }
                    };

                Dispatcher.BeginInvoke(navigate, DispatcherPriority.Render);
            }
        }

	    /// <summary>
	    /// The lock is released in finally, so an exception while building the URL or navigating
	    /// cannot leave later attempts blocked.
	    /// </summary>
	    private void doNavigate()
		{
			lockNavigate_.Value = true;

			try
			{
				if (!navigated)
				{
					// Set title text
					TitleText = string.Format(Purifier.TXT_MASCOT_SEARCH_WINDOW_TITLE, parent_.ActiveProjectManager.MascotServer.Host);

					string url = prepareURL();

					parent_.LogMessage(string.Format("Opening '{0}'", url), Level_e.kNotice);

					PurifierPasswordManager.PurifierPassword password = null;

					// The stored Mascot access credentials for the server are looked up. When
					// found, they are sent as an HTTP Basic Authorization header carrying the
					// Base64 form of "username:password" in ASCII, for example "a:b" becomes
					// "YTpi". The header line ends with CRLF.
					password = PurifierPasswordManager.GetPasswordManager().GetPassword(PasswordType_e.MASCOT_ACCESS_PASSWD_TYPE,
						parent_.ActiveProjectManager.MascotServer.ServerWithoutCGI(), "", true);

					if (password != null)
					{
						string autho = Convert.ToBase64String(Encoding.ASCII.GetBytes(password.Username + ":" + password.Password));

						string headers = "Authorization: Basic " + autho + "\r\n";

						browser_.Navigate(url, "", null, headers);
					}
					else
					{
						browser_.Navigate(url);
					}

					navigated = true;
				}
			}
			finally
			{
				lockNavigate_.Value = false;
			}
		}

		/// <summary>
		/// Builds the search form URL by adding a slash when the server URL lacks one, then
		/// search_form.pl?SEARCH= and the form type, for example
		/// ".../cgi/search_form.pl?SEARCH=PMF". It then adds a session ID when one exists, and
		/// option arguments from the preferences gated by server version.
		/// </summary>
		private string prepareURL()
		{
			string url = parent_.ActiveProjectManager.MascotServer.URL;

			if (!url.EndsWith("/"))
			{
				url += "/";
			}

			url += "search_form.pl?SEARCH=";

			url += formType_.ToString();

			// Logs in when there is no connection, so the session ID can be read from it next.
			if (parent_.ActiveProjectManager != null && parent_.ActiveProjectManager.MascotServer.Connection == null)
			{
				parent_.ActiveProjectManager.MascotServer.LoginToServer();
			}

			if (parent_.ActiveProjectManager != null &&
				!(parent_.ActiveProjectManager.MascotServer.Connection.GetSessionId()).IsNullOrWhiteSpace())
			{
				url += "&sessionID=" + parent_.ActiveProjectManager.MascotServer.Connection.GetSessionId();
			}

			parent_.LogMessage(string.Format("Connecting to '{0}'", url), Level_e.kDebug);

			// SHOWALLMODS=1 is added when the preferences use modifications hidden by the mod
			// file. From the 2.2.100 check onward the fixed and variable mod arguments are added,
			// and from 2.5.100 the database argument; blank arguments are skipped.
			if (parent_.ActiveProjectManager.DistillerData.MascotSearchPrefs != null)
			{
				if (parent_.ActiveProjectManager.DistillerData.MascotSearchPrefs.AnyHiddenModifications(parent_.ActiveProjectManager.MascotConfigFiles.ModFile)) url += "&SHOWALLMODS=1";

				if (parent_.ActiveProjectManager.MascotServer.IsNewerThanOrSame(2, 2, 100))
				{
					var newFixedModsURLArgument = PurifierApiExtensionMethods.PurifierApiExtensionMethods.GetFixedModsURLArgument(parent_.ActiveProjectManager.DistillerData.MascotSearchPrefs);
					var newVariableModsURLArgument = PurifierApiExtensionMethods.PurifierApiExtensionMethods.GetVariableModsURLArgument(parent_.ActiveProjectManager.DistillerData.MascotSearchPrefs);

					if (!newFixedModsURLArgument.IsNullOrWhiteSpace()) url += "&" + newFixedModsURLArgument;
					if (!newVariableModsURLArgument.IsNullOrWhiteSpace()) url += "&" + newVariableModsURLArgument;
				}

				if (parent_.ActiveProjectManager.MascotServer.IsNewerThanOrSame(2, 5, 100))
				{
					var databaseArgument = PurifierApiExtensionMethods.PurifierApiExtensionMethods.GetDatabaseURLArgument(parent_.ActiveProjectManager.DistillerData.MascotSearchPrefs);

					if (!databaseArgument.IsNullOrWhiteSpace()) url += "&" + databaseArgument;
				}
			}

			// FORMVER=3 is added on 2.5.100-or-newer servers even when there are no search
			// preferences.
			if (parent_.ActiveProjectManager.MascotServer.IsNewerThanOrSame(2, 5, 100))
			{
				// select only SEGMENT name
				url += "&FORMVER=3";
			}


			return url;
		}

		
		
		/// <summary>
		/// Can fire more than once. Removing the Navigating handler before adding it keeps exactly
		/// one subscription. Servers passing the 2.8 check with non-MIS forms have script errors
		/// suppressed during preparation. If the connection reports an error, the form is left
		/// unprepared.
		/// </summary>
		private void browser__DocumentCompleted(Object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			if (parent_.ActiveProjectManager.MascotServer.IsNewerThanOrSame(2, 8, -1) && formType_ != SearchFormType_e.MIS)
			{
				browser_.ScriptErrorsSuppressed = true;
			}

			browser_.Navigating -= new WebBrowserNavigatingEventHandler(this.browser__Navigating);
			browser_.Navigating +=
				new WebBrowserNavigatingEventHandler(this.browser__Navigating);

			if (parent_.ActiveProjectDocument.ProjectManager.MascotServer.Connection.ErrorCode != 0)
			{
				return;//no databases?
			}

			// For servers older than the 2.2.100 check, preparation waits 1 second on a worker
			// thread and then runs back on the UI thread, since the DOM may only be touched there.
			Action prepareSearch = () =>
				{
					System.Threading.Thread.Sleep(1000);

					PurifierGUISettings.PurifierApplication.InvokeOnUIThread(() =>
						{
							using (new WFHLongWaitHelper(parent_))
							{
								using (new WaitCursor())
								{
									prepareSearchForm();
								}
							}
						});


				};

			if (!parent_.ActiveProjectManager.MascotServer.IsNewerThanOrSame(2, 2, 100))
			{
				Task.Run(prepareSearch);
				return;
			}

			// Newer servers get the form prepared synchronously inside this event.
			prepareSearchForm();

			if (parent_.ActiveProjectManager.MascotServer.IsNewerThanOrSame(2, 8, -1) && formType_ != SearchFormType_e.MIS)
			{
				// After we finish processing - reenable/enable scripting
				Task.Run(() =>
					{
						// It Seems that mechanism that inits results page removes from DOM tree some elements and inserts new one
						// Thus we need a delay to give mechanism ability to complete
						Task.Delay(1000).Wait();
						// Re-enables script error reporting about 1 second later, from a
						// background task.
						browser_.ScriptErrorsSuppressed = false;
					});
			}
		}

	

		/// <summary>
		/// Every navigation after the first page load is cancelled. A post to nph-mascot.exe counts
		/// as the submit: it is verified, captured, and closes the dialog with DialogResult true.
		/// If verification fails, the navigation is cancelled and the dialog stays open. Field help
		/// links open in the system's default handler. Any exception cancels the navigation and is
		/// reported.
		/// </summary>
		private void browser__Navigating(Object sender, WebBrowserNavigatingEventArgs e)
		{
			try
			{
				parent_.LogMessage(e.Url.ToString(), Level_e.kNotice);

				if (e.Url.ToString().ToLower().Contains("nph-mascot.exe"))
				{
					e.Cancel = true;

					parent_.LogMessage("Capturing search form submit", Level_e.kNotice);

					if (!verifyForm())
					{
						parent_.LogMessage("Search form is invalid", Level_e.kNotice);
						return;
					}

					captureForm();

					this.DialogResult = true;
				}
				else if (e.Url.ToString().ToLower().Contains("search_field_help.html"))
				{
					System.Diagnostics.Process.Start(e.Url.ToString());
					e.Cancel = true;
				}
				else
				{
					e.Cancel = true;
				}
			}
			catch (System.Exception ex)
			{
				e.Cancel = true;
				parent_.ReportException(ex, Source_e.kGUI);
			}
		}

		

		/// <summary>
		/// Runs only after verifyForm has passed, for the intercepted submit. Each
		/// SearchMimeNames_e name present in the DOM is read according to its tag and type, then
		/// extra options are added. The user name and email are saved for prepareSearchForm to
		/// restore next time, and all values are dumped to the log at debug level.
		/// </summary>
		private void captureForm()
		{
			parent_.LogMessage("Capturing Mascot search form values", Level_e.kNotice);

			// Clear out all previous page options
			SearchOptions.Clear();

			// Iterate over Mascot HTML Form input control names and capture each value
			foreach (string name in Enum.GetNames(typeof(SearchMimeNames_e)))
			{
				if (browser_.Document.All[name] != null)
				{
					HtmlElement element = browser_.Document.All[name];
					if (element.TagName.EqualsIgnoreCase("SELECT"))
					{
						// For MIS forms on servers passing the 2.5.100 check, MODS takes every
						// option value in the list rather than only the selected entries. A SELECT
						// with no selection adds no entry at all.
						List<string> selectedValues = (name == SearchMimeNames_e.MODS.ToString() && parent_.ActiveProjectManager.MascotServer.IsNewerThanOrSame(2, 5, 100) && formType_ == SearchFormType_e.MIS) ? selectAllValues(element) : this.selectedSelectValues(element);

						if (selectedValues.Count > 1)
						{
							SearchOptions.Add(name, toCSVString(selectedValues));
						}
						else if (selectedValues.Count > 0)
						{
							SearchOptions.Add(name, selectedValues[0]);

							// uses clientUserId to communicate back
							if (name == SearchMimeNames_e.CLIENTUSERID.ToString())
							{
								// The client user ID select also yields USERNAME from the
								// data-username attribute of its selected option.
								SearchOptions["USERNAME"] = extractUserNameFromSelectedUserId(element);								
							}
						}
					}
					else if (element.TagName.EqualsIgnoreCase("TEXTAREA"))
					{
						// Text areas are captured only for SQ forms; other form types ignore them.
						if (formType_ == SearchFormType_e.SQ)
						{
							SearchOptions.Add(name, element.GetAttribute("value"));
						}
					}
					else if (element.TagName.EqualsIgnoreCase("INPUT"))
					{
						if (element.GetAttribute("type").EqualsIgnoreCase("RADIO"))
						{
							SearchOptions.Add(name, getRadioGroupSelectedValue(name));
						}
						else if (element.GetAttribute("type").EqualsIgnoreCase("checkbox"))
						{
							// Checkboxes are stored as "1" or "0".
							SearchOptions.Add(name, element.GetAttribute("checked").ToBool() == true ? "1" : "0");
						}
						else
						{
							SearchOptions.Add(name, element.GetAttribute("value"));
						}
					}
				}
			}

			// Every form type except PMF gets MULTI_SITE_MODS=1 when the server passes the 2.4
			// check.
			if (formType_ != SearchFormType_e.PMF)
			{
				if (parent_.ActiveProjectManager.MascotServer.IsNewerThanOrSame(2, 4, -1))
				{
					// Enable multi-site PTMs
					SearchOptions.Add("MULTI_SITE_MODS", "1");
				}
			}

			// Save logon details
			if (SearchOptions.ContainsKey("USERNAME"))
			{
				RegistryHelper.WriteString("Settings",
					"SearchFormUsername",
					SearchOptions["USERNAME"]);
			}
			if (SearchOptions.ContainsKey("USEREMAIL"))
			{
				RegistryHelper.WriteString("Settings",
					"SearchFormUseremail",
					SearchOptions["USEREMAIL"]);
			}

			// Output to log if LogLevel set to Debug
			if (parent_.LoggingMonitor.IsLogLevelSet(Level_e.kDebug, Source_e.kPurifierAPI))
			{
				foreach (string optionName in SearchOptions.Keys)
				{
					parent_.LogMessage(optionName + "=" + SearchOptions[optionName], Level_e.kDebug);
				}
			}

		}

		/// <summary>
		/// Scans every INPUT element in the document and returns the value of the first checked
		/// radio button in the named group, or an empty string when none is checked.
		/// </summary>
		private string getRadioGroupSelectedValue(string groupName)
		{
			foreach (HtmlElement element in browser_.Document.GetElementsByTagName("INPUT"))
			{
				if (element.Name.EqualsIgnoreCase(groupName) &&
											element.GetAttribute("type").EqualsIgnoreCase("radio") &&
												 element.GetAttribute("checked").ToBool() == true)
				{
					return element.GetAttribute("value");
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Converts a list - selectedMods - of modification type 
		/// to a CSV string
		/// </summary>
		/// <param name="selectedMods">
		/// </param>
		/// <returns>
		/// String of selected modifications in CSV Format
		/// </returns>
		private string toCSVString(List<string> selectedMods)
		{
			// Each item is wrapped in double quotes and separated by commas, for example A and B
			// give "A","B"; an empty list gives an empty string.
			StringBuilder sb = new StringBuilder();
			foreach(var mod in selectedMods)
			{
				sb.AppendFormat("{0}\"{1}\"", (sb.Length > 0 ? "," : ""), mod );
			}
			return sb.ToString();
		}

		/// <summary>
		/// Gets the selected list of items from a SELECT HTML DOM element.
		/// </summary>
		/// <param name="selectElement">The select element.</param>
		/// <returns>A list containing the selected items.</returns>
		private List<string> selectedSelectValues(HtmlElement selectElement)
		{
			// Collects the InnerHtml of options whose selected attribute is "true". Reaching the
			// "--- none selected ---" option ends the scan and discards everything gathered so
			// far, so options X (selected), placeholder, Y (selected) yield an empty list. A null
			// element also yields an empty list.
			List<string> res = new List<string>();

			if (selectElement != null)
			{
				foreach (HtmlElement element in selectElement.GetElementsByTagName("OPTION"))
				{
					if (element.InnerText.EqualsIgnoreCase("--- none selected ---"))
					{
						if(res.Count > 0)
						{
							res.Clear();
						}
						break;
					}
					
					string selected = element.GetAttribute("selected");
					if (!selected.IsNullOrWhiteSpace() && selected.EqualsIgnoreCase("true"))
					{
						res.Add(element.InnerHtml);
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Returns the data-username attribute of the first selected option, or an empty string
		/// when nothing is selected or the element is null.
		/// </summary>
		private string extractUserNameFromSelectedUserId(HtmlElement useridElement)
		{
			string res = string.Empty;

			if (useridElement != null)
			{
				foreach (HtmlElement element in useridElement.GetElementsByTagName("OPTION"))
				{				
					string selected = element.GetAttribute("selected");
					if (!selected.IsNullOrWhiteSpace() && selected.EqualsIgnoreCase("true"))
					{
						res = element.GetAttribute("data-username");
						break;
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Takes the value attribute of every option regardless of selection, with the same
		/// placeholder rule as selectedSelectValues.
		/// </summary>
		private List<string> selectAllValues(HtmlElement selectElement)
		{
			List<string> res = new List<string>();

			if (selectElement != null)
			{
				foreach (HtmlElement element in selectElement.GetElementsByTagName("OPTION"))
				{
					if (element.InnerText.EqualsIgnoreCase("--- none selected ---"))
					{
						if (res.Count > 0)
						{
							res.Clear();
						}
						break;
					}
					res.Add(element.GetAttribute("value"));
				}
			}
			return res;
		}

        /// <summary>
        /// Runs the page's own JavaScript checks, returning false on the first one that fails or on
        /// any exception, which is logged. A blank DATAFILE field first gets "---" so those checks
        /// see a value, and stringify_mods is run before anything else. The last form named
        /// mainSearch is passed to the checks.
        /// </summary>
        private bool verifyForm()
        {
            try
            {
                if (browser_.Document.All["InputSource-DATAFILE"] != null &&
                    browser_.Document.All["InputSource-DATAFILE"].GetAttribute("VALUE").IsNullOrWhiteSpace())
                {
                    browser_.Document.All["InputSource-DATAFILE"].SetAttribute("VALUE", "---");
                }

                browser_.Document.InvokeScript("stringify_mods");

                object form = null;
                foreach (var o in browser_.Document.Forms)
                {
                    var e = o as HtmlElement;
                    if (e.Name == "mainSearch")
                    {
                        // Only one form allowed
                        form = o;
                    }
                }

                // With a 2.5.100-or-newer server and browser engine version 11 or later, the
                // single verify_form call decides the whole result.
                if (parent_.ActiveProjectManager.MascotServer.IsNewerThanOrSame(2, 5, 100) && browser_.Version.Major >= 11)
                {
                    return (bool) browser_.Document.InvokeScript("verify_form",
                        new[] {((HtmlElement) form).DomElement});
                }

                // PMF forms check the segment, the database and the peptide tolerance, in that
                // order.
                if (formType_ == SearchFormType_e.PMF)
                {
                    if (!(bool) browser_.Document.InvokeScript("verify_SEG",
                        new object[] {((HtmlElement) form).DomElement}))
                    {
                        return false;
                    }

                    if (!(bool) browser_.Document.InvokeScript("verify_DB",
                        new object[] {((HtmlElement) form).DomElement}))
                    {
                        return false;
                    }

                    return (bool) browser_.Document.InvokeScript("verify_TOL", new[]
                    {
                        browser_.Document.All["TOL"].DomElement,
                        browser_.Document.All["TOLU"].DomElement
                    });
                }

                var res = browser_.Document.InvokeScript("verify_TOL", new[]
                {
                    browser_.Document.All["TOL"].DomElement,
                    browser_.Document.All["TOLU"].DomElement
                });

                if (!(bool) res)
                {
                    return false;
                }

                // The fragment tolerance check is given an extra true argument after the two
                // tolerance fields.
                res = browser_.Document.InvokeScript("verify_TOL", new[]
                {
                    browser_.Document.All["ITOL"].DomElement,
                    browser_.Document.All["ITOLU"].DomElement,
                    true
                });

                if (!(bool) res)
                {
                    return false;
                }

                res = browser_.Document.InvokeScript("verify_DB",
                    new object[] {((HtmlElement) form).DomElement});
                if (!(bool) res)
                {
                    return false;
                }

                // Only MIS forms run verify_FORMAT; for other forms the result of verify_DB is
                // checked again here.
                if (formType_ == SearchFormType_e.MIS)
                {
                    res = browser_.Document.InvokeScript("verify_FORMAT", new[] {((HtmlElement) form).DomElement});
                }

                if (!(bool) res)
                {
                    return false;
                }

                if (parent_.ActiveProjectManager.MascotServer.IsNewerThanOrSame(2, 5, 100))
                {
                    browser_.Document.InvokeScript("select_mods", new[] {((HtmlElement) form).DomElement});
                }
                else
                {
                    browser_.Document.InvokeScript("select_mods");
                }

                // On 2.5.100-or-newer servers the final result comes from select_DBs; otherwise it
                // is the result of the last check above.
                if (parent_.ActiveProjectManager.MascotServer.IsNewerThanOrSame(2, 5, 100))
                {
                    res = browser_.Document.InvokeScript("select_DBs");
                }

                return (bool) res;
            }
            catch (Exception e)
            {
                parent_.LoggingMonitor.LogException(e, Source_e.kPurifier);
            }

            return false;
        }


		/// <summary>
		/// Prepares the search form.
		/// </summary>
		private void prepareSearchForm()
		{
			// Any exception is reported, and the form is left as far as preparation got.
			try
			{
				parent_.LogMessage("Preparing Mascot search form", Level_e.kNotice);

				HtmlElement uname = browser_.Document.All["USERNAME"];
				HtmlElement uemail = browser_.Document.All["USEREMAIL"];

				// Set user name and email address from the last search
				// Search from workflow dialog would restore the values also
				if (uname != null && !uname.TagName.EqualsIgnoreCase("SELECT"))
				{
					// A previous user name and email are restored only when USERNAME is a text
					// field, not a select list.
					string usernamePreviouslyUsed = RegistryHelper.ReadString("Settings", "SearchFormUsername", "");
					string emailPreviouslyUsed = RegistryHelper.ReadString("Settings", "SearchFormUseremail", "");

					if (!usernamePreviouslyUsed.IsNullOrWhiteSpace())
					{
						uname.SetAttribute("VALUE", usernamePreviouslyUsed);
					}
					if (uemail != null && !emailPreviouslyUsed.IsNullOrWhiteSpace())
					{
						uemail.SetAttribute("VALUE", emailPreviouslyUsed);
					}
				}

				MascotSearchPreferences mascotSearchPrefs = null;
				// The SQ form builds a separate preference set. Search options come from the de
				// novo tag parameters, while import options, database, taxonomy, quantitation and
				// decoy are taken from the main Mascot preferences.
				if (formType_ == SearchFormType_e.SQ)
				{
					if (parent_.ActiveProjectManager.DistillerData.MascotSearchPrefs != null)
					{
						mascotSearchPrefs = new MascotSearchPreferences();
						mascotSearchPrefs.ImportOptions = parent_.ActiveProjectManager.DistillerData.MascotSearchPrefs.ImportOptions;
						mascotSearchPrefs.SearchOptions = parent_.ActiveProjectManager.DistillerData.DenovoTagPrefs.Parameters.ToMascotSearchPreferences();
						mascotSearchPrefs.SearchOptions.Database = parent_.ActiveProjectManager.DistillerData.MascotSearchPrefs.SearchOptions.Database;
						mascotSearchPrefs.SearchOptions.Taxonomy = parent_.ActiveProjectManager.DistillerData.MascotSearchPrefs.SearchOptions.Taxonomy;
						mascotSearchPrefs.SearchOptions.Quantitation = parent_.ActiveProjectManager.DistillerData.MascotSearchPrefs.SearchOptions.Quantitation;
						mascotSearchPrefs.SearchOptions.Decoy = parent_.ActiveProjectManager.DistillerData.MascotSearchPrefs.SearchOptions.Decoy;
					}
				}
				else if (parent_.ActiveProjectManager.DistillerData.MascotSearchPrefs != null)
				{
					mascotSearchPrefs = parent_.ActiveProjectManager.DistillerData.MascotSearchPrefs;
				}

				if (mascotSearchPrefs != null)
				{
					Dictionary<string, string> mascotOptions = mascotSearchPrefs.ToSubmitOptions();

					// Each non-null tag query contributes one line per precursor charge whose
					// query text is not blank; the lines form the QUERYTAGS value.
					if (formType_ == SearchFormType_e.SQ && tags_ != null)
					{
						StringBuilder tags = new StringBuilder();
						foreach (var tagQuery in tags_)
						{
							if(tagQuery != null)
							{
								foreach (int charge in tagQuery.PrecursorCharges)
								{
									string q = tagQuery.GetQuery(charge);
									if(!q.IsNullOrWhiteSpace())
									{
										tags.AppendLine(q);
									}
								}
							}
						}
						mascotOptions[SearchMimeNames_e.QUERYTAGS.ToString()] = tags.ToString();
					}

					if (! com_.IsNullOrWhiteSpace())
					{
						mascotOptions[SearchMimeNames_e.COM.ToString()] = com_;
					}

					// An explicit com_ wins. Without any COM, the project title is used for
					// independent multifile projects or when the first project has more than one
					// data source. Otherwise the title of the first source of project 1 is used.
					if (!mascotOptions.ContainsKey(SearchMimeNames_e.COM.ToString()))
					{
					    if (parent_.ActiveProjectManager.IsIndependentMultifile ||
					        parent_.ActiveProjectManager.Projects[0].MdroDataSourceCollection.Count > 1)
					    {
					        mascotOptions[SearchMimeNames_e.COM.ToString()] = parent_.ActiveProjectManager.Title;
					    }
					    else
					    {
					        mascotOptions[SearchMimeNames_e.COM.ToString()] = parent_.ActiveProjectManager.GetProject(1).Sources.First().Title;
					    }
					}

					// make sure all the options captured from the HTML form are populated the same way
					foreach (string option in mascotOptions.Keys)
					{
						// Version checks done here to handle the transition from quant_mascot.dat09 to quant_mascot.xsd1
						// At 2.2.0 the namespace of the dat09 file had been selected for the stage 0 
						// development on quant_mascot.xsd1. Unfortunately this meant that a final file with 10 used
						// the dat09 namespace (you can't have the same namespace in a dat09 and xsd1 file). This 
						// causes conflicts when parsing the resulting XML. 
						// These checks ensure that the default value of "do not use" for mascot_quantitation_method
						// in quant_mascot is not overridden by "itraq4", "itraq8", "tmt6", "tmt10" or "tmt11".
						// quant_mascot.dat09 options no longer need to be saved
						if ((option == SearchMimeNames_e.QUANTITATION.ToString() || option == SearchMimeNames_e.IT_MODS.ToString()) && parent_.ActiveProjectManager.MascotServer.IsNewerThanOrSame(2, 2, 100))
						{
							continue;
						}

						// MODS is not pushed into the form on 2.5.100-or-newer servers.
						if (option == SearchMimeNames_e.MODS.ToString() && parent_.ActiveProjectManager.MascotServer.IsNewerThanOrSame(2, 5, 100))
						{
							continue;
						}

						// EXTSEARCH is applied only on servers passing the 2.6.100 check.
						if (option == SearchMimeNames_e.EXTSEARCH.ToString() && !parent_.ActiveProjectManager.MascotServer.IsNewerThanOrSame(2, 6, 100))
						{
							continue;
						}

						HtmlElement htmlElement = browser_.Document.All[option];

						if (htmlElement != null)
						{
							// The CSV value is split and an option is selected only when its
							// InnerText matches exactly; every other option is cleared.
							if (htmlElement.TagName.EqualsIgnoreCase("SELECT"))
							{
								IEnumerable<string> values = mascotOptions[option].SplitCSV();

								HashSet<string> check = new HashSet<string>();
								foreach (string s in values)
								{
									check.Add(s);
								}

								foreach (HtmlElement element in htmlElement.GetElementsByTagName("OPTION"))
								{
									if(check.Contains(element.InnerText))
									{
										element.SetAttribute("selected", "true");
									}
									else
									{
										element.SetAttribute("selected", null);
									}
								}
							}
							else if (htmlElement.TagName.EqualsIgnoreCase("TEXTAREA"))
							{
								htmlElement.SetAttribute("VALUE", mascotOptions[option]);
							}
							else if (htmlElement.TagName.EqualsIgnoreCase("INPUT"))
							{
								// The radio button in the group whose value equals the option,
								// compared case-sensitively, is checked and the rest are
								// unchecked.
								if (htmlElement.GetAttribute("type").EqualsIgnoreCase("RADIO"))
								{
									var optionVal = mascotOptions[option];

									foreach (HtmlElement e in browser_.Document.GetElementsByTagName("INPUT"))
									{
										if (e.GetAttribute("type").EqualsIgnoreCase("RADIO") && e.GetAttribute("name").EqualsIgnoreCase(option))
										{
											if (e.GetAttribute("value").Equals(optionVal))
											{
												e.SetAttribute("CHECKED", "1");
											}
											else
											{
												e.SetAttribute("CHECKED", "");
											}
										}
									}
								}
								else if (htmlElement.GetAttribute("type").EqualsIgnoreCase("checkbox"))
								{
									if (mascotOptions[option].ToBool())
									{
										htmlElement.SetAttribute("CHECKED", "1");
									}
									else
									{
										htmlElement.SetAttribute("CHECKED", "");
									}
								}
								else
								{
									htmlElement.SetAttribute("VALUE", mascotOptions[option]);
								}
							}
						}
					}
				}

				// Browse over raw data is not supported in WEBBROWSER
				if (browser_.Document.All["InputRadio-QUE"] != null)
				{
					browser_.Document.All["InputRadio-QUE"].Enabled = false;
				}

				if (browser_.Document.All["InputSource-QUE"] != null)
				{
					// Dsiable browse button for the file
					browser_.Document.All["InputSource-QUE"].Enabled = false;
				}

				if (browser_.Document.All["InputSource-DATAFILE"] != null)
				{

					bool setAttrLength = true;
					try
					{
						// A failure to change the input type is ignored, and the field is still
						// disabled.
						browser_.Document.All["InputSource-DATAFILE"].SetAttribute("TYPE", "TEXT");
					}
					catch
					{
					}
					if (setAttrLength)
					{
						// Disable direct input from Mascot search form - use MIME sources only.
						browser_.Document.All["InputSource-DATAFILE"].Enabled = false;
					}
				}

				if (browser_.Document.All["InputRadio-DATAFILE"] != null)
				{
					// Set to data file radio button
					browser_.Document.All["InputRadio-DATAFILE"].SetAttribute("CHECKED", "TRUE");
					// Disable option to select another input source
					browser_.Document.All["InputRadio-DATAFILE"].Enabled = false;
				}

				// Spectrum processing is always MSMS_PEAKLISTS
				if (browser_.Document.All[SearchMimeNames_e.ACQUISITION.ToString()] != null)
				{
					// Forces the first acquisition entry and disables the select.
					browser_.Document.All[SearchMimeNames_e.ACQUISITION.ToString()].SetAttribute("selectedIndex", "0");
					// Disable peak processing reselection
					browser_.Document.All[SearchMimeNames_e.ACQUISITION.ToString()].Enabled = false;
				}

				// QUERYTAGS stays editable only on the SQ form.
				if (formType_ != SearchFormType_e.SQ)
				{
					if (browser_.Document.All[SearchMimeNames_e.QUERYTAGS.ToString()] != null)
					{
						browser_.Document.All[SearchMimeNames_e.QUERYTAGS.ToString()].Enabled = false;
					}
				}

				// Allow us to submit the form
				browser_.Document.All["mainSearch"].SetAttribute("onSubmit", "return true");
			}
			catch(Exception ex)
			{
				PurifierGUISettings.PurifierApplication.ReportException(ex, Source_e.kGUI);
			}
		}

		/// <summary>
		/// Raises the event with this dialog as sender, which is what the size-persisting handler
		/// checks for.
		/// </summary>
		private void raisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes the browser and its host only if they were created; with disposing false
		/// nothing is released.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (browser_ != null)
				{
					browser_.Dispose();
				}
				if (wfh_ != null)
				{
					wfh_.Dispose();
				}
			}
		}
	}
}
