/*
 * Supplies DynamicFields objects to the GUI through a static factory, because the constructor is
 * private.
 */
using quasanix.purifier_api.Utils;

namespace quasanix.purifier.gui.Lib
{
    internal class DynamicFieldsImp : DynamicFields
    {
        private DynamicFieldsImp()
            : base()
        {
        }

        internal static IDynamicFields GetDynamicFields()
        {
            return new DynamicFieldsImp();
        }
    }
}
