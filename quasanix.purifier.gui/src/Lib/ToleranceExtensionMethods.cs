/*
 * Maps each tolerance unit to its localized unit label from the Purifier resources, for showing
 * mass tolerances in the GUI.
 */
using quasanix.msparser;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Rover;
using quasanix.purifier.gui.resources;

namespace quasanix.purifier.gui.Lib
{
    public static class ToleranceExtensionMethods
    {
        /// <summary>
        /// Four units have labels. Any other value, such as one cast from an unexpected integer,
        /// shows the generic unknown text.
        /// </summary>
        public static string ToDisplayString(this Tolerance.TOLERANCE unit)
        {
            switch (unit)
            {
                case Tolerance.TOLERANCE.DALTONS:
                    return Purifier.TXT_UNIT_DA;
                case Tolerance.TOLERANCE.MMU:
                    return Purifier.TXT_UNIT_MMU;
                case Tolerance.TOLERANCE.PERCENT:
                    return Purifier.TXT_UNIT_PERCENT;
                case Tolerance.TOLERANCE.PPM:
                    return Purifier.TXT_UNIT_PPM;
                default:
                    return Purifier.TXT_UNKNOWN;
            }
        }
    }
}
