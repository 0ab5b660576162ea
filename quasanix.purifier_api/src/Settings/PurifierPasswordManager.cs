using quasanix.msparser;
using quasanix.msquantlib;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;

namespace quasanix.purifier_api.settings
{
   /// <summary>
   /// A singleton object that allows other code (the mass spec readers and 
   /// modification importers at time of writing) read get/set passwords 
   /// for servers they may need to access.
   /// </summary>
   public class PurifierPasswordManager
   {
      #region public

      public class PurifierPassword
      {
         private string password_;

         /// <summary>
         /// Group/scope of password
         /// </summary>
         public PasswordType_e PasswordType { get; private set; }

         /// <summary>
         /// The server the password allows authentication 
         /// against - this will usually be everything up to and 
         /// including the server name (no path/query even) but 
         /// the idea is that this string is passed to 
         /// CredentialCache.Add(Uri) in .NET so no need to enforce exact format.
         /// 
         /// To suport .ProteinLynx format, Server will contain the path. It is a record key.
         /// </summary>
         public string Server { get; private set; }

         /// <summary>
         /// A user name.
         /// </summary>
         public string Username { get; private set; }
         
         /// <summary>
         /// Get or Set a plain text password. It is held encrypted
         /// and returned as plain text.
         /// </summary>
         public string Password
         {
            get
            {
               // A leading space marks a value as already encrypted; Decrypt splits it on spaces
               // into tokens.
               if (password_.StartsWith(" "))
               {
                  //decrypt it
                  return Decrypt(password_);
               }

               return password_;
            }
            internal set
            {
               string pass = value;
               // A value that already starts with a space is stored as given, which lets encrypted
               // text read from the registry be assigned without being encrypted a second time.
               if (!pass.StartsWith(" "))
               {
                  //encrypt it.
                  pass = Encrypt(pass);
               }
               if (password_ != pass)
               {
                  password_ = pass;
               }
            }
         }

         internal PurifierPassword(PasswordType_e type, string server, string username, string password = "")
         {
            PasswordType = type;
            Server = server;
            Username = username;
            // Going through the setter means even the default empty password is passed to Encrypt
            // before it is stored.
            Password = password;
         }

         public bool SaveToRegistry()
         {
            if (PasswordType == PasswordType_e.Undefined)
               return false;

            // Every type other than HTTP_AUTHENTICATION, MASCOT_SECURITY included, is written to
            // the Proxy section; GetPassword reads from the same two sections.
            string section = PasswordType == PasswordType_e.HTTP_AUTHENTICATION ? "HttpAccess" : "Proxy";

            RegistryHelper.WriteString(section, string.Format("{0}_user", Server), Username);
            // The stored encrypted form is written, not the plain text, so ReadCryptString can
            // decrypt it when reading it back.
            RegistryHelper.WriteString(section, string.Format("{0}_pass", Server), password_);

            return true;
         }
      }
      #endregion

      #region private
     
      private static volatile PurifierPasswordManager pwManager_;

      /// <summary>
      /// A collection of <see cref="PurifierPassword"/>
      /// </summary>
      private HashSet<PurifierPassword> passwords_;

      private bool initialised_;

      /// <summary>
      /// This may override the Rst preferences so may never be used.
      /// </summary>
      internal static DistillerData2 RSTPreferences { get; set; }

      private PurifierPasswordManager()
      {
      }

      private void init()
      {
         if (!initialised_)
         {
            // The flag is set before servers are added because AddPassword checks it and would
            // otherwise call init again.
            initialised_ = true;
            passwords_ = new HashSet<PurifierPassword>();

            // A RSTPreferences set on this class takes precedence over the one held by
            // PurifierApiEnvironment.
            MascotServers servers = RSTPreferences != null ? RSTPreferences.MascotServers : PurifierApiEnvironment.RSTPreferences.MascotServers;

            if (servers != null && servers.Count > 0)
            {
               foreach (MascotServer mServer in servers)
               {
                  if (!mServer.Username.IsNullOrWhiteSpace() && !mServer.Password.IsNullOrWhiteSpace())
                  {
                     // Keyed by the server's address without its cgi path, as the servers look
                     // their logins up.
                     this.AddPassword(PasswordType_e.MASCOT_SECURITY, mServer.ServerWithoutCGI(), mServer.Username, mServer.Password);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Adds a password for the given type, server and user name, or updates it if one already exists.
      /// </summary>
      public void AddPassword(PasswordType_e type, string server, string username, string password = "")
      {
         if (!initialised_)
         {
            init();
         }

         //check if there is already a password in there for that type,server,username - if so, just update.
         var existing = passwords_.Where(p => p.PasswordType == type).Where(p => p.Server.EqualsIgnoreCase(server)).Where(p => p.Username == username).FirstOrDefault();

         if (existing != null)
         {
            existing.Password = password;

            return;
         }

         existing = new PurifierPassword(type, server, username, password);

         passwords_.Add(existing);
      }

      /// <summary>
      /// Retreives the <see cref="PurifierPassword"/> for the given <paramref name="type"/> and <paramref name="server"/> if it has been added
      /// </summary>
      /// <returns><see cref="PurifierPassword"/> if found. If no <see cref="PurifierPassword"/> exists for the given 
      /// <paramref name="type"/> and <paramref name="server"/> returns null</returns>
      public PurifierPasswordManager.PurifierPassword GetPassword(PasswordType_e type, string server, string username = "", bool checkRegistry = true)
      {
         if (!initialised_)
         {
            init();
         }

         if (PurifierApiExtensionMethods.MsParserExtensionMethods.IsLogLevelSet(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.MSINFO, ms_loggingmonitor.Source_e.MSANALYTICSLIB))
         {
            PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.MSINFO, ms_loggingmonitor.Source_e.MSANALYTICSLIB, 262931, ErrorCodes_e.DB2_FETCHING_PASSWORD.GetErrorString(server));
         }

         PurifierPassword result = null;
         // With no user name, the first entry for the type and server is returned, whichever user
         // it belongs to.
         if (!username.IsNullOrWhiteSpace())
         {
            result = passwords_.Where(p => p.PasswordType == type).Where(p => p.Server.EqualsIgnoreCase(server)).Where(p => p.Username == username).FirstOrDefault();
         }
         else
         {
            result = passwords_.Where(p => p.PasswordType == type).Where(p => p.Server.EqualsIgnoreCase(server)).FirstOrDefault();
         }

         // The registry is tried only when nothing usable is held in memory, checkRegistry is set,
         // and the type maps to a registry section.
         if ((result == null || result.Password.IsNullOrWhiteSpace()) && checkRegistry && type != PasswordType_e.Undefined)
         {
            //Create a new one.
            username = RegistryHelper.ReadString(type == PasswordType_e.HTTP_AUTHENTICATION ? "HttpAccess" :"Proxy", string.Format("{0}_user", server));
            string pass = RegistryHelper.ReadCryptString(type == PasswordType_e.HTTP_AUTHENTICATION ? "HttpAccess" : "Proxy", string.Format("{0}_pass", server));
            if (!pass.IsNullOrWhiteSpace())
            {
               AddPassword(type, server, username, pass);
               // The repeat call passes checkRegistry false so it cannot reach the registry again;
               // it returns the entry just added, looked up with the user name read from the
               // registry.
               return GetPassword(type, server, username, false);
            }
         }

         return result;
      }

      /// <summary>
      /// Removes every password held for the given type and server.
      /// </summary>
      /// <returns>The number of passwords removed.</returns>
      public int RemovePassword(PasswordType_e type, string server)
      {
         if (!initialised_)
         {
            init();
         }

         //there should only be one password for a given type and server BUT the API allows multiples if different users
         IEnumerable<PurifierPassword> matches = passwords_.Where(p => p.PasswordType == type).Where(p => p.Server.EqualsIgnoreCase(server));

         int result = 0;
         if (matches != null && matches.Count() > 0)
         {
            // The matches are copied to a list first because removing from passwords_ while
            // iterating the lazy query over it would throw.
            foreach (var p in new List<PurifierPassword>(matches))
            {
               if (passwords_.Remove(p))
               {
                  result++;
               }
            }
         }

         return result;
      }

      public static PurifierPasswordManager GetPasswordManager()
      {
         if (pwManager_ == null)
         {
            lock (lock_)
            {
               if (pwManager_ == null)
                  pwManager_ = new PurifierPasswordManager();
            }
         }

         return pwManager_;
      }

      private static object lock_ = new object();

      #endregion

      #region internal
      /// <summary>
      /// The result is expected to start with a space, which is what the Password getter checks to
      /// decide whether to decrypt.
      /// </summary>
      internal static string Encrypt( string str)
      {
         ms_purifierlic license = ms_purifierlic.getLicensedFeatures();
         return license.Encrypt(str);
      }

      internal static string Decrypt(string str)
      {
         msquantlib.VectorString decryptkey = new msquantlib.VectorString();
         if (!str.IsNullOrWhiteSpace())
         {
            foreach (string token in str.Split(' '))
            {
               if (!token.IsNullOrWhiteSpace())
               {
                  decryptkey.Add(token);
               }
            }

            ms_purifierlic license = ms_purifierlic.getLicensedFeatures();
            return license.Decrypt(decryptkey);            
         }

         // An empty or whitespace input returns an empty string without calling the licence.
         return string.Empty;
      }

      #endregion
   }
}
