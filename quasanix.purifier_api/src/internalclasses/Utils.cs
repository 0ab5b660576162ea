using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Text;
using System.Threading;
using quasanix.msparser;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.Utils;
using quasanix.purifier_api.xic;

namespace quasanix.purifier_api.internalclasses
{
	/// <summary>
	/// String compression and decompression class
	/// </summary>
	public static class StringCompressor
	{
		/// <summary>
		/// Compresses the string.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns></returns>
		public static string CompressString(string text)
		{
			// Output layout: a 4-byte original UTF-8 length in native byte order, then the gzip
			// data, all Base64-encoded. DecompressString reads the length back to size its buffer.
			byte[] buffer = Encoding.UTF8.GetBytes(text);

			using (var ms = new System.IO.MemoryStream())
			{
				// leaveOpen is true so the GZipStream can be disposed, which flushes the gzip
				// trailer, while ms stays readable. Reading ms before that dispose would give
				// truncated data.
				using (var zip = new GZipStream(ms, CompressionMode.Compress, true))
				{
					zip.Write(buffer, 0, buffer.Length);
				}

				ms.Position = 0;

				var compressed = new byte[ms.Length];
				ms.Read(compressed, 0, compressed.Length);

				// The 4-byte header holds the length of the uncompressed bytes, not the compressed
				// ones. For example, "héllo" is 6 UTF-8 bytes, so the header is 06 00 00 00 on a
				// little-endian machine.
				var gzBuffer = new byte[compressed.Length + 4];
				System.Buffer.BlockCopy(compressed, 0, gzBuffer, 4, compressed.Length);
				System.Buffer.BlockCopy(System.BitConverter.GetBytes(buffer.Length), 0, gzBuffer, 0, 4);

				return Convert.ToBase64String(gzBuffer);
			}
		}
		/// <summary>
		/// Decompresses the string.
		/// </summary>
		/// <param name="compressedText">The compressed text.</param>
		/// <returns></returns>
		public static string DecompressString(string compressedText)
		{
			// Null, empty or whitespace input returns an empty string without decoding. Malformed
			// Base64 is not caught here, so it throws FormatException.
			if (string.IsNullOrWhiteSpace(compressedText))
			{
				return string.Empty;
			}

			byte[] gzBuffer = Convert.FromBase64String(compressedText);
			string text = string.Empty;

			System.IO.MemoryStream ms = null;
			try
			{
				ms = new System.IO.MemoryStream();
				// The buffer is sized from the stored length prefix. Any failure inside the try
				// returns an empty string.
				var msgLength = System.BitConverter.ToInt32(gzBuffer, 0);
				ms.Write(gzBuffer, 4, gzBuffer.Length - 4);

				var buffer = new byte[msgLength];

				ms.Position = 0;
				using (var zip = new GZipStream(ms, CompressionMode.Decompress))
				{
					// A single Read call may return fewer bytes than requested, so reading repeats
					// until the buffer is full or the stream ends.
					int offset = 0;
					int read;
					while (offset < buffer.Length && (read = zip.Read(buffer, offset, buffer.Length - offset)) > 0)
					{
						offset += read;
					}
				}

				text = Encoding.UTF8.GetString(buffer);
				// Once ms is set to null, the finally block skips Close, because disposing the
				// GZipStream already closed ms.
				ms = null;
			}
			catch (Exception)
			{
				// ignored
			}
			finally
			{
				ms?.Close();
			}
			
			return text;
		}
	}
	/// <summary>
	/// Base64 string to value converter.
	/// Converts a base64 encoded string into a value;
	/// </summary>
	public static class MSUtils
	{
		private static Dictionary<string, object> mTruths_ = null;
		/// <summary>
		/// Determines if a supplied is a truthy
		/// string. Can either be 
		/// "true" | "t" | "1" | "on" | "yes"
		/// or
		/// System.Boolean.Parse successfully
		/// parses the string. Falls back to false
		/// on exception or missing value.
		/// </summary>
		/// <param name="value">The string to evaluate.</param>
		/// <returns></returns>
		public static bool GetBooleanValue(string value)
		{
			if(string.IsNullOrWhiteSpace(value))
			{
				return false;
			}
			// The lookup table is built lazily without a lock. If two threads build it at once,
			// both fill it with the same keys.
			if(mTruths_ == null)
			{
				mTruths_ = new Dictionary<string, object>();
				mTruths_["true"] = 1;
				mTruths_["t"] = 1;
				mTruths_["1"] = 1;
				mTruths_["on"] = 1;
				mTruths_["yes"] = 1;
			}
			// Matching is case-insensitive through ToLower, so "YES" and "On" count as true. The
			// TryParse fallback accepts forms such as " True " with surrounding spaces, which the
			// table lookup misses.
			if(mTruths_.ContainsKey(value.ToLower()))
			{
				return true;
			}
			else
			{
				if(bool.TryParse(value, out var b))
				{
					return b;
				}
			}
			return false;
		}
		/// <summary>
		/// Converts a given base64 encoded string back into a double.
		/// Assumes that the string represents the standard little endian
		/// representation of a double.
		/// If the BitConverter determines that the current platform
		/// uses a big endian architecture then the order of the bytes 
		/// is be swapped.
		/// </summary>
		/// <param name="base64">The base64.</param>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public static bool ConvertBase64ToDouble(string base64, out double value)
		{
			try
			{
				if(!PurifierApiExtensionMethods.ExtensionMethods.IsNullOrWhiteSpace(base64))
				{
					var buffer = Convert.FromBase64String(base64);
					// if has same endianess then
					// don't need to reverse the bits
					// of the buffer.
					if(!BitConverter.IsLittleEndian)
					{
						byte[] bytes = new byte[buffer.Length];
						for(int i = 0; i < bytes.Length ; i++)
						{
							bytes[i] = buffer[buffer.Length - (i + 1)];
						}
						buffer = bytes;
					}
					value = System.BitConverter.ToDouble(buffer, 0);
					return true;
				}
			}
			catch(Exception)
			{
			}
			// Blank input, bad Base64 and too few bytes all return false with a value of 0.0.
			value = 0.0;
			return false;
		}
		/// <summary>
		/// Encodes as base64.
		/// convert the supplied float as a little endian
		/// encoded double to avoid issues with platform 
		/// endianess.
		/// If the platform natively supports BigEndian then
		/// the order of the bits is reversed.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public static string EncodeAsBase64(double value)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			if(!BitConverter.IsLittleEndian)
			{
				var bytest = new byte[bytes.Length];
				for(int i = 0; i < bytest.Length; i++)
				{
					bytest[i] = bytes[bytes.Length - (i + 1)];
				}
				bytes = bytest;
			}
			return Convert.ToBase64String(bytes);
		}

		/// <summary>
		/// Polls about every 200 ms until the summary reports finished, the result file becomes
		/// invalid, or the caller sets finished. Cancellation is sent to pepsum only once.
		/// </summary>
		internal static void WaitForPeptideSummary(ms_peptidesummary pepsum, LockableValue<bool> finished, out bool cancelled, PurifierProgressPump progress = null)
		{
			cancelled = false;
			long processID = 0;

			if (progress != null)
				processID = progress.AddProgressItem(1, TaskNames.TASK_CREATEPEPTIDESUMMARY, true);

			ms_mascotresfile.KA_TASK currentTask = ms_mascotresfile.KA_TASK.KA_IDLE;

			bool pepSumFinished = false;
			bool cancelRequested = false;
			bool cancelSent = false;
			int progressPercent = 0;
			uint task = 0;
			int id = 0;
			string obj = null;
			int cancel = 0, param1 = 0;
			string param2 = null;

			while (!pepSumFinished)
			{
				// After cancellation is requested, progress is no longer polled. The loop then
				// ends only when finished is set, so the caller must set finished after a cancel.
				if (progress != null && progress.WasCancelRequested(processID))
				{
					if (!cancelSent)
					{
						pepsum.cancelCreateSummary();
						cancelRequested = true;
						cancelled = true;
						cancelSent = true;
					}
				}
				else
				{
					pepSumFinished = pepsum.getCreateSummaryProgress(ref progressPercent, ref task, ref id, ref obj, ref cancel, ref param1, ref param2);

					currentTask = (ms_mascotresfile.KA_TASK)task;

					string currentTaskMessage = TaskNames.GetTaskDisplayName(Enum.GetName(typeof(ms_mascotresfile.KA_TASK), currentTask));

					if (progress != null)
						progress.UpdateProgress(processID, 1, (short)progressPercent, (short)progressPercent, false, currentTaskMessage, ProgressStatus.Running);

					if (!pepsum.getResfile().isValid())
						pepSumFinished = true;
				}

				if (!pepSumFinished && finished.Value)
					pepSumFinished = true;

				if (!pepSumFinished)
					Thread.Sleep(200);
			}

			if (progress != null)
			{
				// Always reports 100% at the end. The status is Cancelled or Finished, depending
				// on whether a cancel was sent.
				progress.UpdateProgress(processID, 1, 100, 100, false, "",
					(cancelRequested) ? ProgressStatus.Cancelled : ProgressStatus.Finished);

				// Remove the item - don't care about errors (one possibility would be
				//  that this is happening on a background thread and that the background
				//  thread may have already killed it off)
				try
				{
					progress.RemoveProgressItem(processID);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Writes one "x&lt;TAB&gt;y" line for each point that has positive intensity, with
		/// numDecimalPlaces digits, using the current culture. For example, 3 places writes 512.250
		/// and 1200.000.
		/// </summary>
		internal static void ExportProfileData(IProfileData profileSource, System.IO.TextWriter swOut, int numDecimalPlaces, PurifierProgressPump progress = null)
		{
			// Handling progress
			long processID = 0;

			if (progress != null)
				processID = progress.AddProgressItem(1, TaskNames.TASK_EXPORTPROFILE, true);

			try
			{
				var spectrumSource = profileSource as Spectrum;
				var ticSource = profileSource as TIC;
				var xicSource = profileSource as XIC;

				// Only Spectrum, TIC and XIC sources are accepted. Any other type throws
				// ArgumentException before anything is written.
				if (spectrumSource == null && ticSource == null && xicSource == null)
					throw new System.ArgumentException("Unrecognised type", "profileSource");

				// Writing out the profile
				int numPoints = profileSource.Count;

				string format = "F" + numDecimalPlaces;

				for (int i = 0; i < numPoints; i++)
				{
					double mass;
					double intens;

					bool ret = profileSource.GetPointXY(i, out mass, out intens);

					Debug.Assert(ret);

					// Points with zero or negative intensity, and points whose read failed, are
					// left out of the output.
					if (ret && intens > 0)
						swOut.Write(string.Format("{0}\t{1}\n", mass.ToString(format), intens.ToString(format)));

					// Updating progress
					if (progress != null)
					{
						// Calculate overall progress
						short progVal = (short)(((double)(i + 1) / (double)numPoints) * 100.0);

						progress.UpdateProgress(processID, 1, progVal, progVal, false, "", ProgressStatus.Running);
					}
				}

				// Updating progress
				if (progress != null)
					progress.UpdateProgress(processID, 1, 100, 100, false, "", ProgressStatus.Finished);
			}
			catch (Exception ex)
			{
				// The wrapper exception only supplies the message for the Error progress state.
				// The original exception is rethrown with its stack intact.
				var ex1 = new PurifierApiInternalException(ex);
				if (progress != null)
					progress.UpdateProgress(processID, 1, 100, 100, false,
						ex1.Message, ProgressStatus.Error);

				throw;
			}
		}
	}
}
