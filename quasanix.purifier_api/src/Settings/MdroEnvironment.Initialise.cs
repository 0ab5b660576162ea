using System.Collections.Generic;
using System.Runtime.InteropServices;
using mdroapi;
using quasanix.purifier_api.errors;

namespace quasanix.purifier_api.settings
{
   public partial class MdroEnvironment
   {
      /// <summary>
      /// Sets up the environment once: its error handler, and which data formats the raw-data
      /// engine can read (asked of a data source collection of the engine). An engine that cannot
      /// be reached leaves every format disabled and the failure in ErrorHandler.
      /// </summary>
      private void initialise()
      {
         ErrorHandler = ErrorHandlerHelper.CreateErrorHandler();
         formatEnabledStatus_ = new Dictionary<mdroDataSourceFormat_e, bool>();
         try
         {
            dsc_ = PurifierApiExtensionMethods.PurifierApiExtensionMethods.CreateMDRODataSourceCollection(this);
            if (dsc_ != null)
            {
               updateFormatEnabledStatus();
            }
         }
         catch (COMException comError)
         {
            ErrorHandler.addError(ErrorCodes_e.ERR_COM_EXCEPTION, comError.Message);
         }
      }
   }
}
