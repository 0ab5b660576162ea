using quasanix.msparser;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.msquantlib;
using mdroapi;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace quasanix.purifier_api.settings
{
   /// <summary>
   /// This class is a singleton class which contains access to Mdro features.
   /// 
   /// Also acts as a mdro cim provider for clients launched from Distiller.
   /// Accordingly, it is essential for clients cim validation to find one MdroEnvironment instance in the process.
   /// 
   /// The only way to programmatically get an instance is via GetMdroEnvironment.
   /// </summary>
   public partial class MdroEnvironment
   {
      #region public

      /// <summary>
      /// Gets the instance of the MdroEnvironment.
      /// </summary>
      /// <returns>MdroEnvironment - can only have one instance.</returns>
      public static MdroEnvironment GetMdroEnvironment()
      {
         // The unlocked check skips the lock once the instance exists; the second check under the
         // lock stops two threads that both saw null from each building one.
         if (mdroEnvironment_ == null)
         {
            lock (lock_)
            {
               if (mdroEnvironment_ == null)
               {
                  mdroEnvironment_ = new MdroEnvironment();
               }
            }
         }

         return mdroEnvironment_;
      }


      /// <summary>
      /// Get the ErrorHandler. Caller can set user messaging agent via a Iusermessenger interface.
      /// </summary>
      public ErrorHandler ErrorHandler { get; private set; }

      /// <summary>
      /// Checks if a version of [format] is enabled.
      /// </summary>
      /// <param name="format">The format, e.g. Mascot Generic format</param>
      /// <returns>Returns true if there is at least one client with this format enabled; otherwise returns false.</returns>
      public bool IsFormatEnabled(mdroDataSourceFormat_e format)
      {
         // An unknown format is stored as false on first query, so later calls and
         // updateFormatEnabledStatus see the same entry; only a listed format is ever set true.
         if (!formatEnabledStatus_.ContainsKey(format))
         {
            formatEnabledStatus_[format] = false;
         }
         return formatEnabledStatus_[format];
      }

      #endregion

      #region private 

      private static volatile MdroEnvironment mdroEnvironment_;
      private static object lock_ = new object();

      private Dictionary<mdroDataSourceFormat_e, bool> formatEnabledStatus_;
      private AgentMgr mdroAgent_;
      private int mdroAgentThreadId_;
      private DataSourceCollection dsc_;

      private MdroEnvironment()
      {
         initialise();
      }

      /// <summary>
      /// Mdro gets an agent which publishes the mdro IMdroCIMensions interface.
      /// </summary>
      /// <returns>AgentMgr : IMdroCIMensions</returns>
      internal AgentMgr GetAgent()
      {

         // The agent is tied to the thread that created it, so a call from any other thread drops
         // it and builds a new one, which then belongs to the calling thread.
         if (mdroAgent_ != null && mdroAgentThreadId_ != System.Threading.Thread.CurrentThread.ManagedThreadId)
         {
            mdroAgent_ = null;
         }

         if (mdroAgent_ == null)
         {
            try
            {
               ms_purifierlic licence = ms_purifierlic.getLicensedFeatures();
               // The agent is created here (no COM activation); a COMException from creation,
               // registration or probing is logged, and the method then returns whatever
               // mdroAgent_ holds, which may be null.
               mdroAgent_ = new AgentMgr();

               // Register the CIM provider
               string strSoftwareContext = mdroAgent_.Context;
               // A licence context from AdditionalSettingsHelper takes precedence; otherwise B6 is
               // used, and an empty or whitespace B6 becomes an empty string.
               string strLicenceContext = PurifierApiEnvironment.AdditionalSettingsHelper != null ? PurifierApiEnvironment.AdditionalSettingsHelper.Invoke() :
                  PurifierApiExtensionMethods.ExtensionMethods.IsNullOrWhiteSpace(PurifierApiEnvironment.B6) ? string.Empty : PurifierApiEnvironment.B6;
               string cimResponse = licence.getCIMResponse(strSoftwareContext, strLicenceContext);
               mdroAgent_.Register(cimResponse);

               mdroAgent_.Probe(0);
               // The thread id is recorded only after Register and Probe succeed, so a failed
               // setup is never treated as owned by this thread.
               mdroAgentThreadId_ = System.Threading.Thread.CurrentThread.ManagedThreadId;
            }
            catch (COMException comError)
            {
               PurifierApiExtensionMethods.MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.MSERR_CRIT, ms_loggingmonitor.Source_e.MSANALYTICSLIB, 262148, comError.Message);
            }
         }
         return mdroAgent_;
      }

      /// <summary>
      /// Redirects the Mdro AgentMgr MdroLog calls to the Distiller log.
      /// </summary>
      /// <param name="eSeverity"></param>
      /// <param name="lMsgId"></param>
      /// <param name="sMessage"></param>
      /// <param name="lContextId"></param>
      private void redirectMdroLogging(mdroLogLevel_e eSeverity, int lMsgId, string sMessage, int lContextId)
      {
         // The lock keeps log calls from the agent from reaching the logging monitor at the same
         // time.
         lock (logLock_)
         {
            PurifierApiExtensionMethods.MsParserExtensionMethods.LogMessage(PurifierApiEnvironment.LoggingMonitor, sMessage, ms_loggingmonitor.Source_e.DISTILLER, eSeverity.ToParserLevel(), lMsgId);
         }
      }
      private object logLock_ = new object();

      /// <summary>
      /// Updates the format enabled status from the mdro clients.
      /// </summary>
      private void updateFormatEnabledStatus()
      {
         var sources = dsc_.FormatsSupported;
         foreach (mdroDataSourceFormat_e format in sources)
         {
            // Formats are only ever switched on here and never reset to false, so a format stays
            // enabled even if a later list leaves it out.
            formatEnabledStatus_[format] = true;
         }
      }

      #endregion
   }
}
