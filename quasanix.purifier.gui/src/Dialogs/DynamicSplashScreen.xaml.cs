using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Utils;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
namespace quasanix.purifier.gui.Dialogs
{
   public partial class DynamicSplashScreen : Window, INotifyPropertyChanged
   {
      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Raises PropertyChanged only when the text actually differs, so repeated identical messages
      /// do not refresh the binding.
      /// </summary>
      public String SplashMessage
      {
         get { return splashMessage_; }
         set {
            if (splashMessage_ != value)
            {
               splashMessage_ = value;
               if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("SplashMessage")); }
            }
         }
      }

      public String ApplicationVersion
      {
         get
         {
            // The second argument is the process bitness, 64 or 32; a 64-bit process therefore
            // formats 64 into the version text.
            return String.Format(Purifier.IDS_SPLASH_VERSION, 
               Assembly.GetExecutingAssembly().GetName().Version,
               Environment.Is64BitProcess ? 64 : 32 );
         }
      }

      public String MDROVersion
      {
         get { return String.Format("MDRO {0}", PurifierApiEnvironment.MdroVersion); }
      }

      public String CopyrightText
      {
         get { return String.Format(Purifier.IDS_SPLASH_COPYRIGHT, PurifierGUISettings.CopyrightYear); }
      }

      /// <summary>
      /// Set once the dispatcher has been shut down; both public methods check it so they do no
      /// work after that.
      /// </summary>
      LockableValue<bool> shutDown_ = new LockableValue<bool>(false);
      String splashMessage_ = String.Empty;

      public DynamicSplashScreen()
      {
         InitializeComponent();
      }

      /// <summary>
      /// Stop the dispatcher as the app's loaded
      /// turn the splash screen off
      /// </summary>
      public void LoadingCompleted()
      {
         // Only the first call shuts down the dispatcher; later calls see the flag and return.
         if(!shutDown_.Value)
         {
            Dispatcher.InvokeShutdown();
            shutDown_.Value = true;
         }
      }

      /// <summary>
      /// Ensure topMost is set to true in case alternative splash screens are used such as
      /// via job execution
      /// </summary>
      public void BringToFront()
      {
         if (!shutDown_.Value)
         {
            // Invoke runs the change on the splash window's dispatcher at Render priority and
            // waits for it.
            this.Dispatcher.Invoke(() => { this.Topmost = true; }, DispatcherPriority.Render);
         }
      }
   }
}
