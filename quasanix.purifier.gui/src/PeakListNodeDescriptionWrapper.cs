/*
 * Shows a peak list tree node as text: ToString returns a description built from the node on first
 * request and kept in a field, so later calls reuse it.
 */
using PurifierApiExtensionMethods;

using quasanix.purifier_api;
using quasanix.purifier.gui.resources;

namespace quasanix.purifier.gui
{
    class PeakListNodeDescriptionWrapper
    {
        private PeakListTreePeakListNode Node { get; set; }

        private string description_;
        private string description
        {
            get
            {
                // The field starts null, so the first read builds the description; later reads
                // return the cached text unless this check rejects it.
                if (description_.IsNullOrWhiteSpace())
                {
                    description_ = Node.BuildDescription();
                }

                return description_;
            }
        }

        internal PeakListNodeDescriptionWrapper(PeakListTreePeakListNode node)
        {
            Node = node;
        }

        public override string ToString()
        {
            return description;
        }
    }
}
