/*
 * Gives the console application a packed value and a set of numbered string entries that name a
 * decompression method and a decryption method for other code to look up at run time.
 */
using quasanix.purifier_api;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.console
{
    internal static class ConsoleApplicationExtensionMethods
    {
        private static string getKVal()
        {
            return "7gEAAB+LCAAAAAAABABNj7l2gzAURH8lPYUgYAJFCmMgQHBYToywO/ZNYreD+frwqFzeMzNXT28fRW5YR9Rj7fj51neYHTzRxuwGoRKPeatKYbOBi30DsUN3g9qkUi8yg58IIFst5i77anrZoHGw/F7ZbgaJ5aEbG6NnBjY7jWXBqrQManp9NbSBN1NQC/jKzo+Ry2GDDhfPk7RzCaAYCtM9lrmA2i2UmNaMhGJ/B1f6etXwDneGGy3055YARFwrMZ+LEjareBr9ZogrsOEnUmdLiRrt5YK9xvNEVgiv1yBYnNUtZfdawdWqpB6q3LYbgIijEyNpt13QHh0rmEuxBrgT44zahd0T6nilg7qkAbUuJBlN5rQBtXOI+aiboz1ZMBNmtVkQ2BQPWj0HPtgTJ8y8X5HjCWySp+qf+olS9uVzBGp2hgJ9JCndL9Am+StGpIUadyl7pwm+KQimeAkx47njtvkHUpZl6+4BAAA=";
        }

        internal static IDynamicFields GetAdditionalSettings(this PurifierCommandlineApplication application)
        {
            // Each call stores the packed value in the shared static environment property as a
            // side effect.
            PurifierApiEnvironment.B6 = getKVal();
            IDynamicFields r = DynamicFieldsFactory.CreateDynamicFields();
            // Keys work in pairs: 1 and 2 give a type name and a method on it, and 3 and 4 do the
            // same for a second type.
            r.SetDynamicFieldValue<string>("1", "quasanix.purifier_api.internalclasses.StringCompressor");
            r.SetDynamicFieldValue<string>("2", "DecompressString");
            r.SetDynamicFieldValue<string>("3", "quasanix.purifier_api.settings.PurifierPasswordManager");
            r.SetDynamicFieldValue<string>("4", "Decrypt");
            return r;
        }

    }
}
