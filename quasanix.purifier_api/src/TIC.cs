/*
 * Wraps a total ion chromatogram that a distiller builds over a source's scans, and exposes its
 * point count, ranges and points through IProfileData or writes them out as text. CreateTIC is the
 * way to get a working instance: it fills in default options from the project's TIC preferences,
 * narrows the scans to a range if asked, builds the chromatogram on a task and waits for it. The
 * profile members read straight through MdroTIC, so they need a successful CreateTIC and must not
 * be used after Dispose.
 */
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.tasks;
using mdroapi;
using System;
using System.Threading.Tasks;

namespace quasanix.purifier_api
{
	public class TIC : IProfileData, IDisposable
	{
		private ITIC2 tic_;

		/// <summary>
		/// Gets the MdroTIC
		/// </summary>
		public ITIC2 MdroTIC
		{
			get { return tic_; }
			protected set { tic_ = value; }
		}

		/// <summary>
		/// Gets the scan collection.
		/// </summary>
		public IScanCollection ScanCollection
		{
			get;
			protected set;
		}

		/// <summary>
		/// Gets the TIC Options
		/// </summary>
		public TICOptions TICOptions { get { return MdroTIC.Options; } }

		/// <summary>
		/// Gets the source
		/// </summary>
		public ISource Source
		{
			get;
			protected set;
		}

		#region IProfileData Members

		/// <summary>
		/// Number of points in profile
		/// </summary>
		public int Count
		{
			get { return MdroTIC.Count; }
		}

		/// <summary>
		/// Maximum acquisition time in seconds.
		/// </summary>
		public double XMax
		{
			get { return MdroTIC.XMax; }
		}

		/// <summary>
		/// Minimum acquisition time in seconds.
		/// </summary>
		public double XMin
		{
			get { return MdroTIC.XMin; }
		}

		/// <summary>
		/// Maximum intensity value of profile
		/// </summary>
		public double YMax
		{
			get { return MdroTIC.YMax; }
		}

		/// <summary>
		/// Minimum intensity value of profile
		/// </summary>
		public double YMin
		{
			get { return MdroTIC.YMin; }
		}

		/// <summary>
		/// The chromatogram hands back boxed objects; the casts unbox them and throw
		/// InvalidCastException unless they hold a double, a double and an int.
		/// </summary>
		public void GetXYId(int index, out double xVal, out double yVal, out int idVal)
		{
			object OBJ_XVal, OBJ_YVal, OBJ_IDVal;
			MdroTIC.GetXYId(index, out OBJ_XVal, out OBJ_YVal, out OBJ_IDVal);
			xVal = (double)OBJ_XVal;
			yVal = (double)OBJ_YVal;
			idVal = (int)OBJ_IDVal;
		}

		public void ExportProfileData(string filename, int numDecimalPlaces, PurifierProgressPump progress = null)
		{
			using (System.IO.StreamWriter swOut = new System.IO.StreamWriter(filename))
			{
				this.ExportProfileData(swOut, numDecimalPlaces, progress);
			}
		}

		/// <summary>
		/// A progress item is added only when a pump is given; on failure that item is set to Error
		/// before the wrapped exception is rethrown.
		/// </summary>
		public void ExportProfileData(System.IO.TextWriter swOut, int numDecimalPlaces, PurifierProgressPump progress = null)
		{
			long progressid = 0;

			if (progress != null)
				progressid = progress.AddProgressItem(1, TaskNames.TASK_EXPORTPROFILE);

			try
			{
				MSUtils.ExportProfileData(this, swOut, numDecimalPlaces, progress);
			}
			catch (Exception ex)
			{
				var pae = new errors.PurifierApiInternalException(ex);
				if (progress != null)
					progress.UpdateProgress(progressid, 1, 100, 100, false, pae.Message, ProgressStatus.Error);
				throw pae;
			}
		}

		/// <summary>
		/// Any exception from GetXYId, such as one from a bad index, becomes a false result with
		/// both coordinates set to zero.
		/// </summary>
		public bool GetPointXY(int index, out double x, out double y)
		{
			try
			{
				int id;
				GetXYId(index, out x, out y, out id);
				return true;
			}
			catch (Exception)
			{
				x = 0;
				y = 0;
				return false;
			}
		}
		#endregion

		public static TIC CreateTIC(ISource source, TICOptions ticOpt = null,
			IDistiller4 distiller = null, int iFirstScan = -1, int iLastScan = -1)
		{
			try
			{
				TIC tic = new TIC();
				tic.Source = source;

				if (distiller == null)
					distiller = new Distiller();

				if (ticOpt == null)
				{
					ticOpt = new TICOptions();
					ticOpt.XUnits = mdroUnits_e.mdroUnitsSeconds;
					ticOpt.AlwaysInterpolateCalibScans = source.Project.ProjectManager.DistillerData.TicPrefs.InterpolateCalibScans;
					ticOpt.Style = source.Project.ProjectManager.DistillerData.TicPrefs.InterpolateDepScans ? mdroTICStyle_e.mdroTICStyleInterpolated : mdroTICStyle_e.mdroTICStyleSparse;
				}
				IScanCollection scanCollection = null;
				// Either bound given selects a subset, e.g. with 100 scans: first -1 and last 50
				// give Subset(0, 50); last 200 gives Subset(0, 99); first 10 and last 5 gives
				// Subset(10, 99), because a last below first falls back to the final scan.
				if (iFirstScan > -1 || iLastScan > -1)
				{
					scanCollection = source.MdroScanCollection.Subset(iFirstScan > 0 ? iFirstScan : 0, (iLastScan > -1 && iLastScan < source.MdroScanCollection.Count && iLastScan >= iFirstScan) ? iLastScan : source.MdroScanCollection.Count - 1);
				}
				else
				{
					scanCollection = source.MdroScanCollection;
				}

				tic.ScanCollection = scanCollection;

				// Wait rethrows a failure from CreateTIC2 wrapped in an AggregateException, which
				// the catch below records.
				Task tskCreateTIC = Task.Factory.StartNew(() =>
				{
					tic.MdroTIC = distiller.CreateTIC2(scanCollection, ticOpt);
				});
				tskCreateTIC.Wait();

				return tic;
			}
			catch (Exception ex)
			{
				// Creation errors go to the project manager's error list, and the caller gets null
				// instead of an exception.
				PurifierApiInternalException pae = new PurifierApiInternalException(ex);
				source.Project.ProjectManager.addError(pae.ErrorCode, pae.Message);
				return null;
			}
		}

		#region IDisposable Support
		private bool disposedValue = false;

		/// <summary>
		/// Only references are dropped, and only on the first call; afterwards the profile members
		/// that read MdroTIC will fail.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				this.Source = null;
				this.MdroTIC = null;
				this.ScanCollection = null;
				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
		#endregion
	}
}
