/*
 * A login window edits the user name and password stored on a MascotServer in place, so the caller
 * reads the credentials back from the same server object once the dialog returns true. The window
 * is its own DataContext, and its title is formatted from the server's host. PasswordBox.Password
 * cannot be data-bound, so the constructor copies the stored password into the box. A
 * PasswordChanged handler then writes each edit back through SetPassword.
 */
using quasanix.purifier_api.distillerdata;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
  /// <summary>
  /// Interaction logic for MascotConnectDlg.xaml
  /// </summary>
  public partial class MascotConnectDlg : Window, INotifyPropertyChanged
  {
    private MascotServer server_;

    public string Header
    {
      get { return string.Format(resources.Purifier.TXT_DLG_MASCOT_LOGIN_HEADER, server_.Host); }
    }

    public string LoginLabelText
    {
      get { return resources.Purifier.TXT_LOGIN; }
    }

    public string CancelLabelText
    {
      get { return resources.Purifier.TXT_CANCEL; }
    }

    public string UserNameLabel
    {
      get { return resources.Purifier.TXT_USER_NAME; }
    }

    public string PasswordLabel
    {
      get { return resources.Purifier.TXT_PASSWORD; }
    }

    public string Username
    {
      get { return server_.Username; }

      set
      {
        server_.Username = value;
        raisePropertyChanged("Username");
      }
    }

    public string Password
    {
      get { return server_.GetPassword(); }

      set
      {
        server_.SetPassword(value);
        raisePropertyChanged("Password");
      }
    }

    public MascotConnectDlg(MascotServer server)
    {
      InitializeComponent();

      // server_ must be set before Title and the password box are filled, because Header and
      // Password both dereference it.
      server_ = server;
      DataContext = this;
      Title = Header;

      // The box is filled before the handler is attached, so loading the stored password does not
      // call SetPassword again.
      password_.Password = Password;
      password_.PasswordChanged += new RoutedEventHandler(password__PasswordChanged);
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    private void raisePropertyChanged(string p)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(p));
      }
    }

    #endregion // INotifyPropertyChanged Members

    #region Controls events

    void password__PasswordChanged(object sender, RoutedEventArgs e)
    {
      Password = password_.Password;
    }

    void login__Click(object sender, RoutedEventArgs e)
    {
      // Setting DialogResult closes the window and makes ShowDialog return true, with the
      // credentials already stored on server_.
      DialogResult = true;
    }
    #endregion // Controls events
  }
}
