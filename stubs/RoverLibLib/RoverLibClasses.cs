// Stand-in for the RoverLib COM library's creatable classes (coclasses). The real component
// draws and computes in the spectrum viewer; here each class only holds what it is given, so
// the desktop program's code that fills and reads these objects runs. The interfaces and enums
// are 009's own interop files, compiled into this project.
using System;
using System.Collections;
using System.Collections.Generic;

namespace RoverLibLib
{
	public class RoverAminoAcid
	{
		public double MonoMass { get; set; }
		public double AvgMass { get; set; }
		public string Residue { get; set; }
		public string LongName { get; set; }
		public string ModifiedName { get; private set; }
		public double Delta { get; private set; }
		public int NeutralLossIndex { get; private set; }
		public double NeutralLoss { get; private set; }
		public bool IsModified { get; private set; }
		/// <summary>The terminal's ion series, as the caller passed it (a COM VARIANT).</summary>
		public object TerminalSerie { get; private set; }
		public string SeriesName { get; private set; }
		public double TerminalMass { get; private set; }
		public bool IsTerminal { get; private set; }
		public RoverAminoAcid AmbiguousResidue1 { get; private set; }
		public RoverAminoAcid AmbiguousResidue2 { get; private set; }
		public bool IsAmbiguous { get; private set; }
		public void Modify(string name, double delta, int neutralLossIndex, double neutralLoss)
		{
			ModifiedName = name; Delta = delta; NeutralLossIndex = neutralLossIndex; NeutralLoss = neutralLoss; IsModified = true;
		}
		public void SetTerminal(object serie, string seriesName, double terminalMass)
		{
			TerminalSerie = serie; SeriesName = seriesName; TerminalMass = terminalMass; IsTerminal = true;
		}
		/// <summary>Marks this position as either of two residues (the method name is spelled as the callers spell it).</summary>
		public void MakeAmbigous(RoverAminoAcid residue1, RoverAminoAcid residue2)
		{
			AmbiguousResidue1 = residue1; AmbiguousResidue2 = residue2; IsAmbiguous = true;
		}
	}

	public class RoverAminoAcids : IRoverAminoAcids, IEnumerable<RoverAminoAcid>
	{
		readonly List<RoverAminoAcid> items_ = new List<RoverAminoAcid>();
		public int Count { get { return items_.Count; } }
		public RoverAminoAcid Item(int idx) { return items_[idx]; }
		public void Add(RoverAminoAcid Amino) { items_.Add(Amino); }
		public IEnumerator<RoverAminoAcid> GetEnumerator() { return items_.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return items_.GetEnumerator(); }
	}

	public class RoverSequence : IRoverSequence
	{
		readonly List<RoverAminoAcids> items_ = new List<RoverAminoAcids>();
		readonly List<string> fixedMods_ = new List<string>();
		readonly List<string> variableMods_ = new List<string>();
		public int Count { get { return items_.Count; } }
		public RoverAminoAcids Item(int idx) { return items_[idx]; }
		/// <summary>The one-letter residues of every position, in order.</summary>
		public string Sequence
		{
			get
			{
				var sb = new System.Text.StringBuilder();
				foreach (var position in items_)
					foreach (var aa in position)
						sb.Append(aa.Residue);
				return sb.ToString();
			}
		}
		public RoverSequence CompactSequence { get { return this; } }
		public void AddBack(RoverAminoAcids subsequence) { items_.Add(subsequence); }
		public void ApplyFixedMod(string Residues, string Title, double Delta) { fixedMods_.Add(Title); }
		public void AddVariableMod(string Residues, string Title, double Delta, int NLIndex, double NeutralLoss) { variableMods_.Add(Title); }
		public void AddTerminal(RoverAminoAcids IStdResidue, string SeriesName, IonSeries ionSerie, double TermMass) { items_.Add(IStdResidue); }
	}

	public class RoverTolerance : IRoverTolerance
	{
		public double Value { get; set; }
		public string Unit { get; set; }
	}

	public class RoverDenovoComb : IRoverDenovoComb
	{
		readonly List<Tuple<int, int, double>> peaks_ = new List<Tuple<int, int, double>>();
		public RoverSequence Sequence { get; set; }
		public void AddPeak(int PeakID, int Ion, double peakMZ) { peaks_.Add(Tuple.Create(PeakID, Ion, peakMZ)); }
	}

	public class RoverDenovoCombs : List<RoverDenovoComb> { }

	public class RoverDenovoDeltas : IRoverDenovoDeltas
	{
		readonly List<Tuple<int, double, int>> deltas_ = new List<Tuple<int, double, int>>();
		public void AddDelta(int PeakID, double Delta, int IonID) { deltas_.Add(Tuple.Create(PeakID, Delta, IonID)); }
		public int Count { get { return deltas_.Count; } }
		[System.Runtime.CompilerServices.IndexerName("PeakID")]
		public int this[int Index] { get { return deltas_[Index].Item1; } }
		public double get_Delta(int Index) { return deltas_[Index].Item2; }
		public int get_IonID(int Index) { return deltas_[Index].Item3; }
	}

	public class RoverDenovoGlue : IRoverDenovoGlue
	{
		public RoverDenovoSolution DenovoSolution { get; set; }
		public uint NTermColor { get; set; }
		public uint CTermColor { get; set; }
		public RoverTolerance FragTolerance { get; set; }
		public double ParentMass { get; set; }
		public int PrecursorCharge { get; set; }
		public RoverDenovoDeltas Deltas { get; set; }
	}

	public class RoverDenovoSolution : IRoverDenovoSolution
	{
		public RoverDenovoCombs CSeries { get; set; } = new RoverDenovoCombs();
		public RoverDenovoCombs NSeries { get; set; } = new RoverDenovoCombs();
		public int NTermCharge { get; set; }
		public int CTermCharge { get; set; }
		public int Score { get; set; }
	}

	public class RoverDigestEntry : IRoverDigestEntry
	{
		readonly List<string> varMods_ = new List<string>();
		public int StartResidue { get; set; }
		public int EndResidue { get; set; }
		public string Sequence { get; set; }
		public double CalculatedMr { get; set; }
		public int Charge { get; set; }
		public string Accession { get; set; }
		public int MissesCleavages { get; set; }
		public int PeakID { get; set; }
		public double MoverZ { get; set; }
		public void AddVarModification(string varMod) { varMods_.Add(varMod); }
	}

	public class RoverDigestList : IRoverDigestList
	{
		readonly List<RoverDigestEntry> entries_ = new List<RoverDigestEntry>();
		public void Add(RoverDigestEntry digestEntry) { entries_.Add(digestEntry); }
		public int Count { get { return entries_.Count; } }
	}

	public class RoverDigestGlue : IRoverDigestGlue
	{
		public RoverDigestList DigestList { get; set; }
		public uint PeakColor { get; set; }
		public uint LineColor { get; set; }
	}

	public class RoverDigestMgr : IRoverDigestMgr
	{
		readonly List<RoverDigestGlue> glues_ = new List<RoverDigestGlue>();
		public void AddDigestGlue(RoverDigestGlue digest) { glues_.Add(digest); }
		public void RemoveAll() { glues_.Clear(); }
	}

	public class RoverFragmentIon : IRoverFragmentIon
	{
		public int Column { get; set; }
		public string Description { get; set; }
		public double mz { get; set; }
		public int PeakID { get; set; }
		public int IonType { get; set; }
		public string ToolTip { get; set; }
		public double RealMz { get; set; }
	}

	public class RoverFragmentLine : List<RoverFragmentIon>
	{
		public void AddIon(RoverFragmentIon ion) { Add(ion); }
	}

	public class RoverFragment : IRoverFragment
	{
		public object Sequence { get; set; }
		public RoverFragmentLine CFragments { get; set; } = new RoverFragmentLine();
		public RoverFragmentLine NFragments { get; set; } = new RoverFragmentLine();
		public double CTermStart { get; set; }
		public double NTermEnd { get; set; }
	}

	public class RoverFragmentGlue : IRoverFragmentGlue
	{
		public uint NTermColor { get; set; }
		public uint CTermColor { get; set; }
		public int CTermCharge { get; set; }
		public int NTermCharge { get; set; }
		public RoverFragment Fragment { get; set; }
		public double PrecursorMr { get; set; }
		public RoverTolerance FragmentTolerance { get; set; }
	}

	public class RoverFragmentMgr
	{
		readonly List<IRoverFragmentGlue> glues_ = new List<IRoverFragmentGlue>();
		public void AddFragmentGlue(IRoverFragmentGlue glue) { glues_.Add(glue); }
		public int GetCount { get { return glues_.Count; } }
		public IRoverFragmentGlue GetItem(int index) { return glues_[index]; }
		public void RemoveAll() { glues_.Clear(); }
	}

	public class RoverMassMark : IRoverMassMark
	{
		public uint ShapeColor { get; set; }
		public uint BarColor { get; set; }
		public MassMarkShapes Shape { get; set; }
		public MassMarkBars Bar { get; set; }
		public MassMarkOrientation Orientation { get; set; }
		public float HeightShape { get; set; }
		public float HeightBar { get; set; }
		public MassMarkHeightMode HeightModeShape { get; set; }
		public MassMarkHeightMode HeightModeBar { get; set; }
		public bool Show { get; set; }
		public string Label { get; set; }
		public string ToolTip { get; set; }
		public double MZRatio { get; set; }
		public int Charge { get; set; }
	}

	public class RoverMassMarks : IRoverMassMarks
	{
		readonly List<RoverMassMark> marks_ = new List<RoverMassMark>();
		public void Add(RoverMassMark mark) { marks_.Add(mark); }
		public int Count { get { return marks_.Count; } }
	}

	public class RoverMassMarkMgr : IRoverMassMarkMgr
	{
		readonly List<RoverMassMarks> lists_ = new List<RoverMassMarks>();
		public void Add(RoverMassMarks list) { lists_.Add(list); }
		public void DeleteAll() { lists_.Clear(); }
	}

	public class RoverRanges : IRoverRanges
	{
		readonly List<Tuple<double, double, uint>> ranges_ = new List<Tuple<double, double, uint>>();
		public void AddRange(double start, double end, uint color) { ranges_.Add(Tuple.Create(start, end, color)); }
		public int Count { get { return ranges_.Count; } }
	}

	public class RoverSeqTagSegment : IRoverSeqTagSegment
	{
		public SegmentState State { get; set; }
		public bool CanExtend { get; set; }
		public bool Extended { get; set; }
	}

	public class RoverSequenceTag : IRoverSequenceTag
	{
		readonly List<RoverSequence> right_ = new List<RoverSequence>();
		public double StartMass { get; set; }
		public double EndMass { get; set; }
		public bool ErrorTag { get; set; }
		/// <summary>The residues added so far, left to right.</summary>
		public string SequenceTag
		{
			get
			{
				var sb = new System.Text.StringBuilder();
				foreach (var s in right_)
					if (s != null) sb.Append(s.Sequence);
				return sb.ToString();
			}
		}
		public void AddRight(RoverSequence newVal) { right_.Add(newVal); }
	}

	/// <summary>Holds the peaks of one side of a sequence tag; GetEntry reads them in turn after Reset.</summary>
	public class RoverSequenceTagSaver
	{
		readonly List<Tuple<double, int, int, bool>> entries_ = new List<Tuple<double, int, int, bool>>();
		int next_;
		public int Count { get { return entries_.Count; } }
		public void Delete() { entries_.Clear(); next_ = 0; }
		public void Reset() { next_ = 0; }
		public void AddEntry(double moverz, int nodes, int miss, bool virt) { entries_.Add(Tuple.Create(moverz, nodes, miss, virt)); }
		public void GetEntry(out double moverz, out int nodes, out int miss, out bool virt)
		{
			var e = entries_[next_++];
			moverz = e.Item1; nodes = e.Item2; miss = e.Item3; virt = e.Item4;
		}
	}

	public class RoverSequenceTags : IRoverSequenceTags
	{
		readonly List<RoverSequenceTag> tags_ = new List<RoverSequenceTag>();
		readonly RoverSequenceTagSaver left_ = new RoverSequenceTagSaver();
		readonly RoverSequenceTagSaver right_ = new RoverSequenceTagSaver();
		public int Count { get { return tags_.Count; } }
		public RoverSequenceTag Item(int idx) { return tags_[idx]; }
		public void Add(RoverSequenceTag itm) { tags_.Add(itm); }
		public RoverSequenceTagSaver LeftSaver() { return left_; }
		public RoverSequenceTagSaver RightSaver() { return right_; }
	}

	public class RoverSequenceTagGlue : IRoverSequenceTagGlue
	{
		public uint SequenceColor { get; set; }
		public uint SugestColor { get; set; }
		public uint ComplementColor { get; set; }
		public RoverTolerance FragTolerance { get; set; }
		public RoverSequence AAs { get; set; }
		public int MissedPeaks { get; set; }
		public bool ErrorTag { get; set; }
		public RoverSequenceTags Tags { get; set; }
		public bool ShowComplementary { get; set; }
		public int StartPeak { get; set; }
		public double ParentMass { get; set; }
		public int ParentCharge { get; set; }
		public RoverTolerance PeptideTolerance { get; set; }
		public RoverSequence TerminalAAs { get; set; }
		public bool SeqtagValid { get; set; }
	}

	public class RoverXIC : IRoverXIC
	{
		double[] seconds_ = new double[0], intensity_ = new double[0];
		public string Description { get; set; }
		public RoverRanges Ranges { get; set; } = new RoverRanges();
		public string ComponentName { get; set; }
		public string Grouping { get; set; }
		public bool IsMemoryEfficientReplicate { get; set; }
		public double TimeShift { get; set; }
		public int Count { get { return seconds_.Length; } }
		public void Init(int Count) { seconds_ = new double[Count]; intensity_ = new double[Count]; }
		public void SetPoint(int Index, double seconds, double intensity, int disp_scanid, int source_scanid) { seconds_[Index] = seconds; intensity_[Index] = intensity; }
		public void SetRange(int Charge, double StartMZ, double EndMZ, double PeptideMZ) { Ranges.AddRange(StartMZ, EndMZ, 0); }
	}

	public class RoverXYTrace : IRoverXYTrace
	{
		double[] x_ = new double[0], y_ = new double[0];
		public int Count { get { return x_.Length; } }
		public void Init(int size) { x_ = new double[size]; y_ = new double[size]; }
		public void SetXY(int lIndex, double XVal, double YVal) { x_[lIndex] = XVal; y_[lIndex] = YVal; }
		public void GetXY(int lIndex, out double pXVal, out double pYVal) { pXVal = x_[lIndex]; pYVal = y_[lIndex]; }
	}
}
