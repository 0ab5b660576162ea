using quasanix.purifier_api.Utils;

namespace quasanix.purifier_api.progress
{
    /// <summary>
    /// Built with cancel and total progress turned on; the SILENT field is set after the base
    /// constructor has created the item.
    /// </summary>
    public class SilentProgressWrapper : PurifierProgressWrapper
    {
        /// <summary>
        /// Constructor - slightly different than progress wrapper, only being created by
        /// Purifier, silenced tasks will not be shown by the progress views, but will be logged
        /// by the progress logger as normal.
        /// </summary>
        /// <param name="noTasks"></param>
        /// <param name="name"></param>
        /// <param name="pump"></param>
        public SilentProgressWrapper(int noTasks, string name, PurifierProgressPump pump = null) : base(noTasks, name,
                                                                                                       true, true, pump)
        {
            // The flag keeps views from showing the item, while the progress logger still records
            // it.
            Pump.SetProgressItemDynamicField(ProgressID, DynamicFieldNames.SILENT, true);
        }
    }
}
