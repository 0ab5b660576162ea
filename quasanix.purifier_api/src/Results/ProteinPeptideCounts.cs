/*
 * Holds one protein's peptide counts, keyed by accession and group; the constructor sets every
 * property once, and the private setters keep the value read-only afterwards.
 */
namespace quasanix.purifier_api.Results
{
	internal struct ProteinPeptideCounts
	{
		public int Group { get; private set; }
		public string Accession { get; private set; }
		public int NumPeptides { get; private set; }
		public int NumSigPeptides { get; private set; }
		public int NumSigSequences { get; private set; }
		public int NumUniqueSigSequences { get; private set; }

		/// <summary>
		/// Accession comes before group here, the reverse of the ProteinRatio constructor's order.
		/// </summary>
		public ProteinPeptideCounts(string accession, int group, int numPeptides, int numSigPeptides, int numSigSequences, int numUniqueSigSequences)
		{
			Accession = accession;
			Group = group;
			NumPeptides = numPeptides;
			NumSigPeptides = numSigPeptides;
			NumSigSequences = numSigSequences;
			NumUniqueSigSequences = numUniqueSigSequences;
		}
	}
}
