using quasanix.purifier_api.resources;

namespace quasanix.purifier_api.Utils
{
    /// <summary>
    /// The API's own texts that a client needs to see as they are, for example to recognise a
    /// progress job by the name the API gave it.
    /// </summary>
    public static class PurifierApiResources
    {
        /// <summary>The name of the search submission job.</summary>
        public static string IDS_SUBMIT_MASCOTSEARCH { get { return PurifierRes.IDS_SUBMIT_MASCOTSEARCH; } }

        /// <summary>"Processing {0}", {0} being the title of what is processed.</summary>
        public static string TXT_PROCESSING { get { return PurifierRes.TXT_PROCESSING; } }
    }
}
