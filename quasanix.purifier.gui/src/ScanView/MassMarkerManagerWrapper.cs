using System;
using System.Collections.Generic;
using System.Linq;
using RoverLibLib;

namespace quasanix.purifier.gui.ScanView
{
    public class MassMarkerManagerWrapper
    {
        /// <summary>
        /// Mirrors the sets handed to the COM manager; a set added twice is tracked once.
        /// </summary>
        private HashSet<RoverMassMarks> marks_ = new HashSet<RoverMassMarks>();
        public IRoverMassMarkMgr RoverMassMarkMgr { get; }
        object lock_ = new object();

        public MassMarkerManagerWrapper()
        {
            RoverMassMarkMgr = new RoverMassMarkMgr();
        }

        public void Add(RoverMassMarks marks)
        {
            // Every call shares one lock, so Delete can re-enter DeleteAll and Add on the same
            // thread without deadlock.
            lock (lock_)
            {
                RoverMassMarkMgr.Add(marks);
                marks_.Add(marks);
            }
        }
        public void Delete(RoverMassMarks marks)// Hack since there appears to be some odd memory sharing issues with the COM delete call.
        {
            lock (lock_)
            {
                // Unknown or null sets are ignored, so the viewer is only rebuilt when the set is
                // actually shown.
                if (marks != null && marks_.Contains(marks))
                {
                    // Snapshot the sets before DeleteAll empties both the viewer and marks_, so
                    // each remaining one can be re-added to the COM manager.
                    var tmp = new List<RoverMassMarks>(marks_);
                    DeleteAll();
                    marks_.Clear();
                    foreach (var m in tmp)
                    {
                        // Reference comparison, so only the passed set is dropped; the other sets
                        // are re-added in set order.
                        if (m != marks)
                        {
                            Add(m);
                        }
                    }
                }
            }
        }

        public void DeleteAll()
        {
            lock (lock_)
            {
                if (marks_.Count > 0)
                {
                    RoverMassMarkMgr.DeleteAll();
                    marks_.Clear();
                }
            }
        }
    }
}
