/*
 * Calls CalcNow inside a TaskTimer labelled with the XIC calculation error code and the
 * application's long-wait helper, then returns its result. A null calculator returns false without
 * creating either wrapper.
 */
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.xic;

namespace quasanix.purifier.gui.Lib
{
    public static class XICExtensionMethods
    {
        public static bool Calculate(this XICCalculator calculator)
        {
            if (calculator != null)
            {
                using (new TaskTimer("Calculate XIC", ErrorCodes_e.PURIFIERERROR_XIC_CALC))
                {
                    using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                    {
                        return calculator.CalcNow();
                    }
                }
            }
            return false;
        }
    }
}
