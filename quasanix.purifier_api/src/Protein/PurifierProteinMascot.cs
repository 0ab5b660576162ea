/*
 * Presents one protein hit from a loaded Mascot search through the IPurifierProtein interface.
 * Most values are read on demand from the wrapped ms_protein and from the parent Search. Many
 * getters first check that this object is not disposed and that the search is still loaded;
 * otherwise they return an empty string, -1 or null. PrepareModsForDigest collects the protein's
 * peptide matches once into a list. GetPeptideCount and CreateModVector then read that list by
 * start and end position, so they depend on it having run. Dispose drops the references to the
 * protein and to the search.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PurifierApiExtensionMethods;

using quasanix.msparser;
using quasanix.purifier_api.Peptide;

namespace quasanix.purifier_api.Protein
{
	public class PurifierProteinMascot : IPurifierProtein, IDisposable
	{
		#region Properties & Fields

		#region State properties

		/// <summary>
		/// Indicates whether the IPurifierProtein is disposed.
		/// </summary>
		public bool IsDisposed
		{
			get
			{
				return this.disposed_;
			}
		}

		#endregion


		#region Core properties

		/// <summary>
		/// Parent search.
		/// </summary>
		public Search SearchResult { get; private set; }

		/// <summary>
		/// Mascot protein.
		/// </summary>
		public ms_protein MascotProtein { get; private set; }

		/// <summary>
		/// Set from outside this class; when present it supplies Sequence and the length passed to
		/// the emPAI calculation.
		/// </summary>
		public Sequence.GetSeqProtein ProteinSequenceInformation { get; internal set; }

		#endregion


		#region Direct convenience properties

		/// <summary>
		/// Indicates whether the protein has peptides.
		/// This should always be true.
		/// </summary>
		public Boolean HasPeptides
		{
			get
			{
				return true;
			}
		}


		/// <summary>
		/// Built once and cached. When the protein is a family member and its hit has more than one
		/// member, the result is hit.member, such as 3.2. Otherwise, including when the member
		/// number is 0 or absent, it is just the hit number.
		/// </summary>
		public string HitRankString
		{
			get
			{
				if (this.disposed_ || SearchResult == null || SearchResult.Disposed || !SearchResult.Loaded)
				{
					return String.Empty;
				}

				// The cache is filled only on a loaded, undisposed search, so the early empty
				// result above is never cached.
				if( hitOrFamilyRankString_.IsNullOrWhiteSpace())
				{
					int? hitNumber = this.GetHitNumber();
					int? memberNumber = this.GetMemberNumber();
					if (memberNumber != null && memberNumber.Value > 0)
					{
						var members = SearchResult.ProteinsManager.GetNumberOfFamilyMembers(hitNumber.Value);
						if (members > 1)
						{
							hitOrFamilyRankString_ = String.Format("{0}.{1}", hitNumber.Value, memberNumber.Value);
						}
						else
						{
							hitOrFamilyRankString_ = String.Format("{0}", hitNumber.Value);
						}
					}
					else
					{
						hitOrFamilyRankString_ = String.Format("{0}", hitNumber.Value);
					}
				}

				return this.hitOrFamilyRankString_;
			}
		}

		/// <summary>
		/// Protein description.
		/// </summary>
		public String Description
		{
			get
			{
				if (this.disposed_ || SearchResult == null || SearchResult.Disposed || !SearchResult.Loaded)
				{
					return string.Empty;
				}

				string descr;
				// The description comes from the search's proteins manager; with no entry there
				// the result is an empty string.
				if (SearchResult != null && SearchResult.ProteinsManager != null && SearchResult.ProteinsManager.TryGetProteinDescription(this, out descr))
				{
					return descr;
				}

				return string.Empty;
			}
		}


		/// <summary>
		/// Protein mass (Da).
		/// </summary>
		public Int32 Mass
		{
			get
			{
				if (this.disposed_)
				{
					return -1;
				}

				double mass;
				// Rounded to the nearest whole dalton by adding 0.5 before truncating, so 52345.6
				// becomes 52346; -1 marks a missing mass or a disposed object.
				if (SearchResult != null && SearchResult.ProteinsManager != null && SearchResult.ProteinsManager.TryGetProteinMass(this, out mass))
				{
					return (int)(mass + 0.5);
				}

				return -1;
			}
		}


		/// <summary>
		/// Protein expectation value.
		/// </summary>
		public Double? Expect
		{
			get
			{
				if (this.disposed_ || SearchResult == null || SearchResult.Disposed || !SearchResult.Loaded)
				{
					return null;
				}

				// When AnyPeptideSummaryMatches is set and true, no protein expectation is
				// reported; otherwise it is derived from the protein's score by the search
				// summary.
				if (SearchResult.AnyPeptideSummaryMatches != null)
				{
					if (SearchResult.AnyPeptideSummaryMatches.Value)
					{
						return null;
					}
				}

				return SearchResult.Summary.getProteinExpectationValue( this.MascotProtein.getScore() );
			}
		}


		/// <summary>
		/// Protein database name.
		/// </summary>
		public String Database
		{
			get
			{
				if (this.disposed_ || SearchResult == null || SearchResult.Disposed || !SearchResult.Loaded)
				{
					return String.Empty;
				}

				if (this.SearchResult.Loaded)
				{
					return this.SearchResult.SearchParams.getDB(this.DB);
				}
				else
				{
					return String.Empty;
				}
			}
		}


		/// <summary>
		/// Protein database number.
		/// </summary>
		public Int32 DB
		{
			get
			{
				if (this.disposed_ || SearchResult == null || SearchResult.Disposed || !SearchResult.Loaded)
				{
					return -1;
				}

				return this.MascotProtein.getDB();
			}
		}


		/// <summary>
		/// Protein database number if protein comes from the spectral library
		/// database.  Null otherwise.
		/// </summary>
		public Int32? SpectralLibraryDBIndex
		{
			get
			{
				if (this.disposed_ || SearchResult == null || SearchResult.Disposed || !SearchResult.Loaded)
				{
					return null;
				}

				// Only checked when the search has a spectral-library peptide summary and this
				// protein's database number is above the number of databases in the search
				// parameters. The first peptide's query and rank then name the ALLPEPTIDES entry
				// that lists its databases.
				if (this.SearchResult.AnyPeptideSummarySpectralLibrary == true &&
					this.DB > this.SearchResult.SearchParams.getNumberOfDatabases())
				{
					IPurifierPeptide peptide;
					if (!this.GetPeptide(1, out peptide))
					{
						// Should not happen
						return null;
					}

					string parameterName = string.Format("q{0}_p{1}_db",
						peptide.Query,
						peptide.Rank);
					string dBString = this.SearchResult.Mascotresfile.getSectionValueStr(ms_mascotresfile.section.MSSECTION_ALLPEPTIDES, parameterName);
					if (!dBString.IsNullOrWhiteSpace())
					{
						// The value is read two characters at a time, each pair taken as one
						// database number, and the first number whose database type is a spectral
						// library is returned.
						for (int i = 0; i < dBString.Length; i += 2)
						{
							int dBIndex = new String(new char[] { dBString[i], dBString[i + 1] }).ToInt(0);
							DATABASE_TYPE dBType = this.SearchResult.Mascotresfile.getDatabaseType(dBIndex);

							if (dBType == DATABASE_TYPE.SEQ_FILE_SPECLIB)
							{
								return dBIndex;
							}
						}
					}
				}

				return null;
			}
		}


		/// <summary>
		/// Frame of each peptide match.
		/// </summary>
		public Int32[] Frames
		{
			get
			{
				if (this.disposed_ || SearchResult == null || SearchResult.Disposed || !SearchResult.Loaded)
				{
					return new Int32[0];
				}

				if (this.SearchResult.Loaded)
				{
					// Collects the distinct frame numbers over peptides 1 to getNumPeptides
					// inclusive; the order of the returned array follows the set, not the peptide
					// order.
					var frames = new HashSet<Int32>();
					for (Int32 i = 1; i <= this.MascotProtein.getNumPeptides(); ++i)
					{
						frames.Add(this.MascotProtein.getPeptideFrame(i));
					}

					if (frames.Count == 1 && frames.ElementAt(0) == 0)
					{
						// Single frame 0 is not very interesting to report
						// as it is the same for all peptides
						return new Int32[0];
					}

					return frames.ToArray();
				}
				else
				{
					return new Int32[0];
				}
			}
		}


		/// <summary>
		/// Protein EmPAI.
		/// </summary>
		public Double? EmPAI
		{
			get
			{
				// Only MS/MS searches whose peptide summary has emPAI values give a result; the
				// sequence length is also passed when sequence information has been attached.
				if (this.SearchResult.IsMSMS && this.SearchResult.PeptideSummary.anyEmPAI())
				{
					if (this.ProteinSequenceInformation != null)
					{
						return this.SearchResult.PeptideSummary.getProteinEmPAI(this.Accession, this.DB, this.ProteinSequenceInformation.Length);
					}
					else
					{
						return this.SearchResult.PeptideSummary.getProteinEmPAI(this.Accession, this.DB);
					}
				}
				return null;
			}
		}


		
		#endregion

		#endregion


		#region Construction & destruction

		/// <summary>
		/// Initializes a new instance of the IPurifierProtein class.
		/// </summary>
		/// <param name="protein">Mascot protein to use</param>
		/// <param name="result">Parent search</param>
		internal PurifierProteinMascot(ms_protein protein, Search result)
		{
			this.MascotProtein = protein;
			this.SearchResult = result;
		}

		/// <summary>
		/// Indicates whether the IPurifierProtein is part of a mixture.
		/// </summary>
		public bool IsPMFMixture
		{
			get
			{
				if( disposed_ )
				{
					return false;
				}
				return MascotProtein.isPMFMixture();
			}
		}

		/// <summary>
		/// Add peptide information calculated by the given Query
		/// </summary>
		/// <param name="modPeptide">Peptide information</param>
		public void AddModPeptide(Sequence.ModPeptide modPeptide)
		{
			// Null peptides are ignored, and the list is created on first use, so modPeptides_
			// stays null until a peptide is added.
			if (modPeptide == null)
			{
				return;
			}
			if (modPeptides_ == null)
			{
				modPeptides_ = new List<Sequence.ModPeptide>();
			}
			modPeptides_.Add(modPeptide);
		}

		/// <summary>
		/// Dispose the IPurifierProtein object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose the IPurifierProtein object.
		/// </summary>
		/// <param name="disposing">true if the objects managed resources should also be disposed</param>
		protected virtual void Dispose(bool disposing)
		{
			// Guarded so that a second call does nothing; references are dropped only when called
			// through Dispose(), and the getters that check the flag set here then return their
			// empty values.
			if (!this.disposed_)
			{
				if (disposing)
				{
					if (this.MascotProtein != null)
					{
						// ms_protein is returned from memory
						// references in ms_proteinhits.
						// It cannot be disposed.
						this.MascotProtein = null;
					}
					this.SearchResult = null;
				}
				this.disposed_ = true;
			}
		}

		#endregion


		#region IPurifierProtein Members

		public IProjectManager ProjectManager
		{
			get
			{ 
				// With no parent search, this logs a warning through the default msparser monitor
				// and returns null.
				if (SearchResult != null)
				{
					return SearchResult.ProjectManager;
				}
				ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.LEVEL_WARNING, ms_loggingmonitor.Source_e.SOURCE_MSPARSER, 263067, "SearchResult is unloaded", 0);

				return null;
			}
		}

		public String Sequence
		{
			get
			{
				// Empty until sequence information has been attached.
				if (ProteinSequenceInformation != null)
				{
					return ProteinSequenceInformation.Sequence;
				}
				else
				{
					return string.Empty;
				}
			}
		}

		public String Accession
		{
			get
			{
				if (this.disposed_)
				{
					return string.Empty;
				}

				return this.MascotProtein.getAccession();
			}
		}

		private bool disposed_;

		/// <summary>
		/// Peptides found by PrepareModsForDigest or added through AddModPeptide, searched by exact
		/// span in GetPeptideCount and CreateModVector.
		/// </summary>
		private List<Sequence.ModPeptide> modPeptides_;
		/// <summary>
		/// Set once the peptides have been gathered, so repeated calls do not add the same peptides
		/// again.
		/// </summary>
		private bool modsPrepared_;
		/// <summary>
		/// Cache for HitRankString; empty or whitespace means it has not been built yet.
		/// </summary>
		private String hitOrFamilyRankString_;

		public void PrepareModsForDigest(ms_modvector fixedMods, ms_modvector varMods, IProjectManager manager = null)
		{
			if (!modsPrepared_)
			{
				for (Int32 i = 1; i <= this.MascotProtein.getNumPeptides(); ++i)
				{
					// Peptide matches marked DUPLICATE_IGNORE are skipped. For the rest, the query
					// and getPeptideP value locate the ms_peptide, and the protein's start and end
					// for that match build the ModPeptide.
					if (this.MascotProtein.getPeptideDuplicate(i) != ms_protein.DUPLICATE.DUPLICATE_IGNORE)
					{
						ms_peptide peptide;
						if (this.SearchResult.PeptidesManager.GetPeptide(this.MascotProtein.getPeptideQuery(i),
							this.MascotProtein.getPeptideP(i), out peptide))
						{
							Sequence.ModPeptide modPeptide;
							if (quasanix.purifier_api.Sequence.ModPeptide.GetModPeptide(peptide,
								this.MascotProtein.getPeptideStart(i),
								this.MascotProtein.getPeptideEnd(i), out modPeptide))
							{
								this.AddModPeptide(modPeptide);
							}
						}
					}
				}
				modsPrepared_ = true;
			}
		}

		public int GetPeptideCount(int start, int end)
		{
			// Starts at 1 to count the unmodified arrangement that CreateModVector gives for index
			// 0, then adds one per stored peptide with exactly this start and end; two such
			// peptides give 3.
			int count = 1;

			if (modPeptides_ != null)
			{
				foreach (Sequence.ModPeptide peptide in modPeptides_)
				{
					if (peptide.StartPos == start && peptide.EndPos == end)
					{
						++count;
					}
				}
			}
			return count;
		}

		public vectori CreateModVector(int index, int start, int end, ms_modvector selectedVariableMods = null)
		{
			vectori vecReturn = new vectori();
			// Index 0 is the unmodified arrangement: all zeros, one per residue plus two terminal
			// slots, so start 10 and end 14 give seven zeros.
			if (index == 0)
			{
				vecReturn.Resize(end - start + 1 + 2, 0);
				return vecReturn;
			}
			// Index k picks the k-th stored peptide with exactly this span, counting from 1, and
			// decodes its VarModsStr; an index beyond the matches falls back to the all-zero
			// vector.
			int count = 0;
			if (modPeptides_ != null)
			{
				foreach (Sequence.ModPeptide peptide in modPeptides_)
				{
					if (peptide.StartPos == start && peptide.EndPos == end)
					{
						++count;
						if (count == index)
						{
							string buf = peptide.VarModsStr.ToLower();
							for (int i = 0; i < buf.Length; i++)
							{
								// Digits are mapped to their offset from '0' and lowercased letters
								// to 10 upward from 'a', so "0010" becomes 0,0,1,0.
								vecReturn.Add(buf[i] >= 'a' ? buf[i] - 'a' + 10 : buf[i] - 0x30);
							}
							return vecReturn;
						}
					}
				}
			}
			vecReturn.Resize(end - start + 1 + 2, 0);
			return vecReturn;
		}

		public String NTerm { get; private set; }

		public String CTerm { get; private set; }

		public String PepNTerm { get; private set; }

		public String PepCTerm { get; private set; }

		public long? Score
		{
			get
			{
				if (this.disposed_)
				{
					return null;
				}
				// Rounded to the nearest integer by adding 0.5 before the cast, so 45.5 becomes
				// 46.
				return (long)(this.MascotProtein.getScore() + 0.5);
			}
		}

		public PeakList PeakList
		{
			get { 
				// When the search has a protein summary, the result is the peak list at [1, 1] of
				// project 1; otherwise it is null.
				if( SearchResult.ProteinSummary != null )
				{
					return SearchResult.ProjectManager.GetProject(1).PeakLists[1, 1];
				}
				else
				{
					return null;
				}
			}
		}


		#endregion
	}
}
