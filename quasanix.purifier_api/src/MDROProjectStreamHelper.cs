using System;
using System.Collections.Generic;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api
{
	/// <summary>
	/// Caches per stream and segment whether a stream exists, so repeated checks skip the project
	/// call.
	/// </summary>
	class MDROProjectStreamHelper : IMDROProjectStreamHelper, IDisposable
	{
	    private Dictionary<string, bool> streamsPresent_;
	    private mdroapi.MDROProject project_;

	    internal mdroapi.MDROProject MDROProject
	    {
            get { return project_; }
	    }

	    public bool IsValid {get { return project_ != null && project_.IsOpen; } }

        internal MDROProjectStreamHelper(mdroapi.MDROProject project)
	    {
	        project_ = project;
	    }

	    public bool DoesStreamExist(mdroapi.mdroProjectStm_e streamId, long segment = 0)
	    {
	        return doDoesStreamExist(streamId, false, segment);
	    }

	    /// <summary>
	    /// With refreshCache the cached entry is dropped and the project is queried again. An
	    /// invalid helper always reports false and leaves the cache untouched.
	    /// </summary>
	    private bool doDoesStreamExist(mdroapi.mdroProjectStm_e streamId, bool refreshCache, long segment)
	    {
            if (IsValid)
	        {
	            if (streamsPresent_ == null)
	                streamsPresent_ = new Dictionary<string, bool>();

	            // Key is the stream id's name, an underscore and the segment, so each segment is
	            // cached separately.
	            var key = getStreamKey(streamId, segment);

	            if (refreshCache && streamsPresent_.ContainsKey(key))
	                streamsPresent_.Remove(key);
	            if (!streamsPresent_.ContainsKey(key))
	                streamsPresent_[key] = MDROProject.DoesStreamExist(streamId, segment);
	            return streamsPresent_[key];
	        }
	        return false;
	    }

	    public bool ExtractStreamToFile(string path, mdroapi.mdroProjectStm_e streamId, long segment = 0)
		{
			bool result = false;

		    // Uses the cached existence flag, so extraction is only attempted for a stream known
		    // to exist.
		    result = DoesStreamExist(streamId, segment);
		    if (result)
		        result = project_.ExtractStreamToFile(path, streamId, segment);

			return result;
		}

		/// <summary>
		/// Save the contents of a file into a stream.   If the stream already exists, it will overwrite it.
		/// </summary>
		/// <param name="path">path to a file</param>
		/// <param name="streamId">name of stream</param>
		/// <param name="segment">associated segment</param>
		/// <param name="showProgress">indicate if it should show progress or not</param>
		/// <param name="progressMessage">the message to show when showing progress. first {0} is the percentage.</param>
		/// <returns>true if able to write file</returns>
		public bool SaveFileToStream(string path, mdroapi.mdroProjectStm_e streamId, long segment = 0, bool showProgress = true, string progressMessage = "")
		{
			// Deleting first makes the write replace any existing stream rather than add to it.
			if (DoesStreamExist(streamId, segment))
				DeleteStream(streamId, segment);

			// OpenStream returns null when the helper is not valid, so this path relies on
			// IsValid.
			var stream = OpenStream(streamId, (int) mdroapi.mdroOpenFileFlag_e.mdroOpenFileFlag_Write, segment);
			try
			{
				stream.LoadFromFile(path, showProgress, progressMessage);
			}
			finally
			{
				// Runs even if loading throws, so the stream is never left open.
				stream.Close();
				stream = null;
			}

			// Refreshes the cache because the delete and write changed the stream.
			return doDoesStreamExist(streamId, true, segment);
		}

		public bool DeleteStream(mdroapi.mdroProjectStm_e streamId, long segment = 0)
		{
		    if (IsValid)
		    {
                if (DoesStreamExist(streamId, segment)) // avoid the natural, 'unavoidable' exception in this case. 
                {
                    project_.DeleteStream(streamId, segment);

                    // Entry dropped so the check below queries the project, not the stale cached
                    // value.
                    var key = getStreamKey(streamId, segment);

                    if (streamsPresent_ != null && streamsPresent_.ContainsKey(key))
                        streamsPresent_.Remove(key);

                    return DoesStreamExist(streamId, segment);
                }
            }

			return false;
		}

		public mdroapi.IMDROProjectIOStream OpenStream(mdroapi.mdroProjectStm_e streamId, int openFlags, long segmentId = 0)
		{
		    if (IsValid)
		    {
		        return project_.OpenStream(openFlags, streamId, segmentId);
		    }

		    return null;
		}

        #region Non-Public Methods

	    private string getStreamKey(mdroapi.mdroProjectStm_e streamId, long segment)
	    {
	        return string.Format("{0}_{1}",streamId.ToString(),segment);
	    }
        #endregion Non-Public Methods

        #region IDisposable Support
		private bool disposedValue;

		/// <summary>
		/// Only drops the project reference without closing it; afterwards IsValid is false. Repeat
		/// calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				project_ = null;
				disposedValue = true;

			}
		}


		~MDROProjectStreamHelper() {
		   Dispose(false);
		 }

		// This code added to correctly implement the disposable pattern.
		public void Dispose()
		{
			// Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
		}
		#endregion IDisposable Support
	}//class
}//ns
