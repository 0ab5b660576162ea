/*
 * Wraps a Rover digest manager: each non-null digest glue is converted and added while a count is
 * kept under one lock, so RemoveAll calls the manager only after something was added.
 */
using System;
using RoverLibLib;

namespace quasanix.purifier.gui.ScanView
{
    public class DigestManagerWrapper
    {
        private int digestCount_;
        public IRoverDigestMgr RoverDigestManager { get; }
        /// <summary>
        /// Shared by both methods so that adding and clearing never interleave with the count.
        /// </summary>
        object lock_ = new object();

        public DigestManagerWrapper()
        {
            RoverDigestManager = new RoverDigestMgr();
            digestCount_ = 0;
        }

        public void AddDigestGlue(purifier_api.Digest.DigestGlue digest)
        {
            lock (lock_)
            {
                // A null digest is skipped and leaves the count unchanged.
                if (digest != null)
                {
                    RoverDigestManager.AddDigestGlue(
                        Lib.RoverLibHelper.ToRoverLib(digest) as RoverDigestGlue);
                    ++digestCount_;
                }
            }
        }

        public void RemoveAll()
        {
            lock (lock_)
            {
                if (digestCount_ > 0)
                {
                    RoverDigestManager.RemoveAll();
                    digestCount_ = 0;
                }
            }
        }
    }
}
