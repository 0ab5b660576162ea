using quasanix.purifier_api.xml;

namespace quasanix.purifier_api
{
    // The callers name the same schema namespaces in several ways; each name gives the value kept
    // in XmlSchemaStrings.

    internal static class PurifierXML
    {
        internal const string PREFERENCES_NS = XmlSchemaStrings.DistillerPreferences_NS;
    }

    internal static class DistillerNamespaces
    {
        internal const string DENOVO_XMLNS = XmlSchemaStrings.DeNovo_NS;
    }

    internal static class PurifierConstants
    {
        internal const string NS_DISTILLER_DATA_1 = XmlSchemaStrings.DistillerData1_NS;
        internal const string NS_DISTILLER_PREFERENCES_1 = XmlSchemaStrings.DistillerPreferences_NS;
    }

    internal static class PurifierServerAPI
    {
        internal const string DISTILLER_DATA_NS = XmlSchemaStrings.DistillerData1_NS;
        internal const string DISTILLER_PREFERENCES_NS = XmlSchemaStrings.DistillerPreferences_NS;
    }
}
