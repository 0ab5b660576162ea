using System.Collections.Generic;
using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.sequencetags;

namespace quasanix.purifier.gui.Lib
{
    /// <summary>
    /// Something that holds a sequence tag with the peak list it was found in.
    /// </summary>
    public interface ISequenceTagProvider
    {
        bool IsValid { get; }
        ms_sequencetag ToSequenceTag();
        List<PurifierSequenceTag> ToDisplayableSequenceTags();
        GUIProjectDocument GetProjectDocument();
        PeakList ToPeakList();
        string ToMGFQuery();
        void RefreshSequenceTag();
        void SetInvalid();
    }
}
