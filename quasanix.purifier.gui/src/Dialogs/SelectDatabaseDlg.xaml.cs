/*
 * Dialog that splits the server's active databases into an available list and a selected list,
 * starting from the names the caller passes in. Both lists are sorted by name and grouped by
 * database type, and the dialog itself serves as the converter that turns each type into its group
 * heading. The add and remove handlers move items between the two collections. After each move or
 * selection change the dialog raises notifications so the button-enabled properties are read
 * again. How many databases may be chosen depends on the server version checks. The caller reads
 * SelectedDatabaseNames once DialogResult is true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Editors;
using quasanix.purifier_api.distillerdata;

using Purifier = quasanix.purifier.gui.resources.Purifier;
using quasanix.msparser;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.Lib;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs {
	/// <summary>
	/// Interaction logic for SelectDatabaseDlg.xaml
	/// </summary>
	public partial class SelectDatabaseDlg : Window, INotifyPropertyChanged, IValueConverter {
		#region fields
		MascotServer server_;
		#endregion

		#region properties
		public ObservableCollection<DisplayDatabaseDetails> Databases {
			get {
				return databases_;
			}
			set {
				if (databases_ != value) {
					databases_ = value;
					raisePropertyChanged("Databases");
				}
			}
		}

		/// <summary>
		/// Holds the same DisplayDatabaseDetails instances that are moved out of Databases, so
		/// Remove matches by reference.
		/// </summary>
		public ObservableCollection<DisplayDatabaseDetails> SelectedDatabases {
			get;
			set;
		}

		/// <summary>
		/// Builds a new list on each read, in collection order rather than the sorted display
		/// order.
		/// </summary>
		public List<string> SelectedDatabaseNames {
			get {
				List<string> res = new List<string>();
				foreach(DisplayDatabaseDetails db in SelectedDatabases) {
					res.Add(db.DatabaseName);
				}
				return res;
			}
		}

		ObservableCollection<DisplayDatabaseDetails> databases_;

		/// <summary>
		/// Extended allows several items to be picked at once. Single limits the pick to one.
		/// </summary>
		public System.Windows.Controls.SelectionMode SelectionMode {
			get {
				return server_.IsMascot2Point6OrLater() ? System.Windows.Controls.SelectionMode.Extended : System.Windows.Controls.SelectionMode.Single;
			}
		}

		/// <summary>
		/// No selection gives false. On the newest servers any selection is allowed. On
		/// 2.3-or-later servers, all newly picked items and all databases already chosen must share
		/// one type: picking two protein databases while a nucleotide one is already chosen gives
		/// false. On older servers a database can be added only while none is chosen, which limits
		/// the result to one.
		/// </summary>
		public bool IsSelectDatabaseEnabled {
			get {
				var items = availableDatabasesControl_.SelectedItems;

				if(items.Count == 0) {
					return false;
				}

				if(server_.IsMascot2Point6OrLater()) {
					if(Databases.Count > 0) {
						return true;
					} else {
						return false;
					}
				}


				if(server_.IsMascot2Point3OrLater()) {
					// In Mascot 2.3 you can select multiple "nucleotide" and "protein" databases,
					// but no other combination.
					if(items.Count > 1) {
						// Comparing each neighbouring pair is enough, because equal types chain
						// through the whole selection.
						for(int i = 1; i < items.Count; ++i) {
							if((items[i - 1] as DisplayDatabaseDetails).DatabaseType != (items[i] as DisplayDatabaseDetails).DatabaseType) {
								return false;
							}
						}
					}

					foreach(var item in SelectedDatabases) {
						if(item.DatabaseType != (items[0] as DisplayDatabaseDetails).DatabaseType) {
							return false;
						}
					}
					return true;
				}

				return SelectedDatabases.Count == 0;
			}
		}

		public bool IsDeselectDatabaseEnabled {
			get {
				var items = selectedDatabasesControl_.SelectedItems;
				return items.Count > 0;
			}
		}

		public string DlgTitle {
			get {
				if(server_.IsMascot2Point3OrLater()) {
					return resources.Purifier.IDS_SELECT_DATABASES;
				} else {
					return resources.Purifier.IDS_SELECT_DATABASE;
				}
			}
		}

		public string Ok { get { return resources.Purifier.TXT_OK; } }
		public string Cancel { get { return resources.Purifier.TXT_CANCEL; } }
		#endregion


		#region construction
		/// <summary>
		/// server_ is set before InitializeComponent, so any property getter reached while the XAML
		/// loads can use it.
		/// </summary>
		public SelectDatabaseDlg(MascotServer server, ms_databases databases, List<string> selectedDatabases) {
			server_ = server;

			InitializeComponent();
            HelpProvider.SetHelpString(this, "Documents/Reference/Pref_Mascot.htm");

			// Names are copied into a set for constant-time lookup, and duplicates collapse. A
			// name that matches no active database is dropped.
			HashSet<string> selectedDatabasesNames = new HashSet<string>();
            foreach (var db in selectedDatabases) {
                selectedDatabasesNames.Add(db);
			}

			this.Databases = new ObservableCollection<DisplayDatabaseDetails> ();
			this.SelectedDatabases = new ObservableCollection<DisplayDatabaseDetails>();

			for(int i = 0; i < databases.getNumberOfDatabases(); ++i) {
				ms_databaseoptions databaseOptions = databases.getDatabase(i);
				// Inactive databases appear in neither list.
				if(databaseOptions.isActive()) {
	                if (selectedDatabasesNames.Contains(databaseOptions.getName())) {
						SelectedDatabases.Add(new DisplayDatabaseDetails() {
							DatabaseName = databaseOptions.getName(),
							DatabaseType = (DATABASE_TYPE)databaseOptions.getDBType()
						});
	                } else {
						Databases.Add(new DisplayDatabaseDetails() {
							DatabaseName = databaseOptions.getName(),
							DatabaseType = (DATABASE_TYPE)databaseOptions.getDBType()
						});
	                }
				}
			}

			// Passing this as the converter makes group headings show DATABASE_TYPE display
			// strings instead of raw enum names.
			var groupDescription = new PropertyGroupDescription(
				"DatabaseType", this
			);

			// The one group description is shared by both default views, so both lists group the
			// same way.
			CollectionView availableDatabasesView = (CollectionView)CollectionViewSource.GetDefaultView(Databases);
			availableDatabasesView.GroupDescriptions.Add(groupDescription);
			availableDatabasesView.SortDescriptions.Add(new System.ComponentModel.SortDescription("DatabaseName", ListSortDirection.Ascending));
			availableDatabasesControl_.ItemsSource = availableDatabasesView;

			CollectionView selectedDatabasesView = (CollectionView)CollectionViewSource.GetDefaultView(SelectedDatabases);
			selectedDatabasesView.GroupDescriptions.Add(groupDescription);
			selectedDatabasesView.SortDescriptions.Add(new System.ComponentModel.SortDescription("DatabaseName", ListSortDirection.Ascending));
			selectedDatabasesControl_.ItemsSource = selectedDatabasesView;

			raisePropertyChanged("SelectionMode");
		}
		#endregion

		void raisePropertyChanged([CallerMemberName] string property = "") {
			if(PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}

		#region event handling
		public event PropertyChangedEventHandler PropertyChanged;

		#region IValueConverter
		/// <summary>
		/// value is the DatabaseType of a grouped item, so the cast holds for group names produced
		/// by the description above.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			return ((DATABASE_TYPE)value).ToDisplayString();
		}

		/// <summary>
		/// Grouping only reads values, so converting back is unsupported.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotSupportedException();
		}
		#endregion

		void addDatabase_Click(object sender, RoutedEventArgs e) {
			var selectedItems = availableDatabasesControl_.SelectedItems;
			// Items are collected first because removing them from Databases also changes
			// SelectedItems while it is being enumerated.
			var itemsToRemove = new List<DisplayDatabaseDetails>();
			foreach(var item in selectedItems) {
				SelectedDatabases.Add(item as DisplayDatabaseDetails);
				itemsToRemove.Add(item as DisplayDatabaseDetails);
			}
			foreach(var item in itemsToRemove) {
				Databases.Remove(item);
			}
			raisePropertyChanged("IsSelectDatabaseEnabled");
			raisePropertyChanged("IsDeselectDatabaseEnabled");
		}

		void removeDatabase_Click(object sender, RoutedEventArgs e) {
			var selectedItems = selectedDatabasesControl_.SelectedItems;
			// Same two-step move as addDatabase_Click, in the opposite direction.
			var itemsToRemove = new List<DisplayDatabaseDetails>();
			foreach(var item in selectedItems) {
				Databases.Add(item as DisplayDatabaseDetails);
				itemsToRemove.Add(item as DisplayDatabaseDetails);
			}
			foreach(var item in itemsToRemove) {
				SelectedDatabases.Remove(item);
			}
			raisePropertyChanged("IsSelectDatabaseEnabled");
			raisePropertyChanged("IsDeselectDatabaseEnabled");
		}

		void selectDatabasesControls__SelectedIndexChanged(object sender, RoutedEventArgs e) {
			raisePropertyChanged("IsSelectDatabaseEnabled");
			raisePropertyChanged("IsDeselectDatabaseEnabled");
		}

		void ok_Click(object sender, RoutedEventArgs e) {
			DialogResult = true; // modal, will close the dialogue.
		}

		#endregion
	}

	/// <summary>
	/// Plain holder with no equality override, so collection lookups compare instances.
	/// </summary>
	public class DisplayDatabaseDetails {
		public string DatabaseName {
			get;
			set;
		}

		public DATABASE_TYPE DatabaseType {
			get;
			set;
		}
	}
}
