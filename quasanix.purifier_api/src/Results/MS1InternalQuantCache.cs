/*
 * Caches three values for an MS1 quantitation page (a protein range minimum, maximum and range
 * string) in a small key/value database stored as a Rover stream inside the project. Saving fills
 * an in-memory dictionary, writes it to a temporary tinycdb file and copies that file into the
 * project stream. Loading extracts the stream to a temporary file, opens it and copies the values
 * back into the dictionary. The stream id is QUANTRESULT_PURIFIER_CACHE_OFFSET plus a page number,
 * and both static entry points use the same QuantitationData.ProjectStreamId, so a saved cache can
 * be found again on load.
 */
using System.Collections.Generic;
using quasanix.msparser;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.internalclasses;

namespace quasanix.purifier_api.Results
{
    /// <summary>
    /// time taken to save and load cache.
    /// 
    /// for a test project with 3 quant pages, 
    ///   1 MS1
    ///   1 MS1 Reporter
    ///   1 MS2 Reporter
    /// 
    /// pre-cache, the project takes 17-22s to fully load
    /// 
    /// after cache, the project takes 7-11s to fully load
    /// </summary>
    internal class MS1InternalQuantCache
    {
        /// <summary>
        /// Picks the project a load reads from and supplies the owner for temporary files.
        /// </summary>
        private readonly IProjectManager manager_;
        /// <summary>
        /// Added to QUANTRESULT_PURIFIER_CACHE_OFFSET to form the Rover stream id read by Load;
        /// LoadCache passes the project stream id here.
        /// </summary>
        private readonly int quantPage_;

        /// <summary>
        /// definitions are sacred! never change these, you'll break serialized data in older projects.
        /// </summary>
        internal enum MS1QuantInternalCacheKeys_e
        {
            RANGE_MIN, // this is a true index into this range, and should only ever range between 1..Protein.Count
            RANGE_MAX,
            PROTEIN_RANGE_STR
        };

        /// <summary>
        /// Stays null until the first SetCacheValue; GetCachedValue treats null as an empty cache.
        /// </summary>
        private Dictionary<MS1QuantInternalCacheKeys_e, object> cache_;

        internal MS1InternalQuantCache(IProjectManager manager, int quantPage)
        {
            manager_ = manager;
            quantPage_ = quantPage;
        }

        /// <summary>
        /// Returns true only when the stream exists, extracts, and its index opens; any earlier
        /// failure returns false and leaves the dictionary untouched.
        /// </summary>
        internal bool Load()
        {
            var result = false;
            // Independent multifile projects keep the cache on the multiproject's MDRO project;
            // otherwise it is on project 1.
            using (var s = manager_.IsIndependentMultifile ? new MDROProjectStreamHelper(manager_.Multiproject.MdroProject) : new MDROProjectStreamHelper(manager_.GetProject(1).MdroProject))
            {
                if (!s.IsValid)
                    return false;

                // The stream id is the fixed offset plus the page, so page 2 reads offset + 2.
                if (s.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmRover, RovFileStreamNamesAndOffsets.QUANTRESULT_PURIFIER_CACHE_OFFSET + quantPage_))
                {
                    // The tinycdb reader works on a file path, so the stream is copied to a
                    // temporary file that is disposed when this block ends.
                    using (var tempFile = new TemporaryFile(manager_, ".tmp"))
                    {
                        if (s.ExtractStreamToFile(tempFile.FilePath, mdroapi.mdroProjectStm_e.mdroProjectStmRover, RovFileStreamNamesAndOffsets.QUANTRESULT_PURIFIER_CACHE_OFFSET + quantPage_))
                        {
                            var tinycdb = new ms_tinycdb(tempFile.FilePath, "1.0", string.Empty);
                            // Passing false opens the existing index for reading rather than
                            // creating it.
                            if (tinycdb.openIndexFile(false))
                            {
                                // Keys are looked up by enum name, matching how SaveCacheToProject
                                // wrote them.
                                SetCacheValue(MS1QuantInternalCacheKeys_e.RANGE_MIN, tinycdb.getIntFromKey(MS1QuantInternalCacheKeys_e.RANGE_MIN.ToString()));
                                SetCacheValue(MS1QuantInternalCacheKeys_e.RANGE_MAX, tinycdb.getIntFromKey(MS1QuantInternalCacheKeys_e.RANGE_MAX.ToString()));
                                SetCacheValue(MS1QuantInternalCacheKeys_e.PROTEIN_RANGE_STR, tinycdb.getValueFromKey(MS1QuantInternalCacheKeys_e.PROTEIN_RANGE_STR.ToString()));
                                result = true;
                            }
                            tinycdb?.closeIndexFile();
                        }
                    }
                }
            }
            return result;
        }

        internal T GetCachedValue<T>(MS1QuantInternalCacheKeys_e key)
        {
            // A missing key or empty cache yields default(T), so 0 for the int ranges and null for
            // the string; a stored value of a different type makes the cast throw.
            return cache_ != null && cache_.ContainsKey(key) ? (T)cache_[key] : default(T);
        }
        internal void SetCacheValue<T>(MS1QuantInternalCacheKeys_e key, T value)
        {
            if (cache_ == null)
                cache_ = new Dictionary<MS1QuantInternalCacheKeys_e, object>();

            // Setting an existing key replaces its value.
            cache_[key] = value;
        }
        /// <summary>
        /// Writes to the project passed in, using projectStreamId rather than quantPage_ to choose
        /// the stream.
        /// </summary>
        internal bool SaveCacheToProject(mdroapi.MDROProject project, int projectStreamId)
        {
            using (var tempFile = new TemporaryFile(manager_, ".tmp"))
            {
                var tinycdb = new ms_tinycdb(tempFile.FilePath, "1.0", string.Empty);
                if (tinycdb.prepareToCreate() && tinycdb.isValid())
                {
                    // Keys never set are written as their defaults, 0 for RANGE_MIN or RANGE_MAX
                    // and null for PROTEIN_RANGE_STR.
                    foreach (var key in EnumExtensions.GetEnumerator<MS1QuantInternalCacheKeys_e>(MS1QuantInternalCacheKeys_e.RANGE_MIN))
                    {
                        switch (key)
                        {
                            case MS1QuantInternalCacheKeys_e.RANGE_MIN:
                                tinycdb.saveIntForKey(key.ToString(), GetCachedValue<int>(key));
                                break;
                            case MS1QuantInternalCacheKeys_e.RANGE_MAX:
                                tinycdb.saveIntForKey(key.ToString(), GetCachedValue<int>(key));
                                break;
                            case MS1QuantInternalCacheKeys_e.PROTEIN_RANGE_STR:
                                tinycdb.saveValueForKey(key.ToString(), GetCachedValue<string>(key));
                                break;
                        }
                    }

                    // The index is closed before the temporary file is copied, so the stream
                    // receives the finished database.
                    if (tinycdb.finishCreate())
                    {
                        tinycdb.closeIndexFile();
                        using (var s = new MDROProjectStreamHelper(project))
                        {
                            // A save counts as successful only if the stream can be found
                            // afterwards.
                            if (s.SaveFileToRoverStream(tempFile.FilePath, RovFileStreamNamesAndOffsets.QUANTRESULT_PURIFIER_CACHE_OFFSET + projectStreamId, true, ""))
                                return s.DoesRoverStreamExist(RovFileStreamNamesAndOffsets.QUANTRESULT_PURIFIER_CACHE_OFFSET + projectStreamId);
                        }
                    }
                }
            }
            return false;
        }

        internal static bool SaveCacheToProject(mdroapi.MDROProject project, QuantitationData quantitationData)
        {
            // Only MS1 quantitation with a quantified range is cached; otherwise nothing is
            // written and false is returned.
            if (quantitationData.IsMS1Quantitation && quantitationData.QuantifiedRange != null)
            {
                var cache = new MS1InternalQuantCache(quantitationData.Search.ProjectManager, quantitationData.ProjectStreamId);
                // The range always starts at 1 and ends at the hit count, so a search summary with
                // 250 hits stores 1 and 250.
                cache.SetCacheValue(MS1QuantInternalCacheKeys_e.RANGE_MIN, 1);
                cache.SetCacheValue(MS1QuantInternalCacheKeys_e.RANGE_MAX, quantitationData.Search.Summary.getNumberOfHits());
                cache.SetCacheValue(MS1QuantInternalCacheKeys_e.PROTEIN_RANGE_STR, quantitationData.QuantifiedRange.ToRangeString());
                return cache.SaveCacheToProject(project, quantitationData.ProjectStreamId);
            }
            return false;
        }

        internal static bool LoadCache(QuantitationData quantitationData, out MS1InternalQuantCache cache)
        {
            // The out cache is created even when loading fails, and its getters then return
            // defaults.
            cache = new MS1InternalQuantCache(quantitationData.Search.ProjectManager, quantitationData.ProjectStreamId);
            return cache.Load();
        }
    }
}
