/*
 * Holds one named ratio for a protein within a group, set once through the constructor; N, SD,
 * RatioValue and RatioProbability are nullable, so a ratio can be stored while any of them is
 * absent.
 */
namespace quasanix.purifier_api.Results
{
	internal struct ProteinRatio
	{
		public int Group { get; private set; }
		public string Accession { get; private set; }
		public int? N { get; private set; }
		public double? SD { get; private set; }
		public string RatioName { get; private set; }
		public double? RatioValue { get; private set; }
		public double? RatioProbability { get; private set; }

		internal ProteinRatio(int group, string accession, int? n, double? sd, string ratioName, double? ratioValue, double? ratioProbability)
		{
			Group = group;
			Accession = accession;
			N = n;
			SD = sd;
			RatioName = ratioName;
			RatioValue = ratioValue;
			RatioProbability = ratioProbability;
		}
	}
}
