// Stand-in for the native de novo sequencing engine behind quasanix.denovo (not to be had here).
// A plain search: the fragment peaks of a query are read as one ion ladder, and each step between
// two peaks whose mass difference matches a residue mass within the ion tolerance becomes a
// residue of a solution. The engine does not read the masses, modification, instrument or enzyme
// files it is given; it uses the standard residue masses below.
namespace quasanix.denovo {

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

internal static class IonSeries {
  // Series ids; each mask is 1 << id.
  internal const int A = 0, ANH3 = 1, B = 2, BNH3 = 3, Y = 4, YNH3 = 5, C = 6, X = 7, Z = 8,
                     AH2O = 9, BH2O = 10, YH2O = 11, Z1 = 12, Z2 = 13, Count = 14;

  internal static readonly string[] Names = {
    "a", "a-NH3", "b", "b-NH3", "y", "y-NH3", "c", "x", "z", "a-H2O", "b-H2O", "y-H2O", "z+1", "z+2"
  };

  internal static uint Mask(int id) {
    return 1u << id;
  }

  // N-terminal and C-terminal families.
  internal static readonly uint NTermMask = Mask(A) | Mask(ANH3) | Mask(AH2O) | Mask(B) | Mask(BNH3) | Mask(BH2O) | Mask(C);
  internal static readonly uint CTermMask = Mask(Y) | Mask(YNH3) | Mask(YH2O) | Mask(X) | Mask(Z) | Mask(Z1) | Mask(Z2);
}

internal static class TolUnits {
  // Same numbering as quasanix.denovo.TOL_UNITS.
  internal const int Dalton = 0, KiloDalton = 1, Mmu = 2, Percent = 3, Ppm = 4;

  internal static bool IsValid(int units) {
    return units >= Dalton && units <= Ppm;
  }

  /// <summary>
  /// The tolerance in daltons at the given mass; percent and ppm are relative to that mass.
  /// </summary>
  internal static double ToDaltons(double tol, int units, double mass) {
    switch (units) {
      case KiloDalton: return tol * 1000.0;
      case Mmu: return tol / 1000.0;
      case Percent: return mass * tol / 100.0;
      case Ppm: return mass * tol / 1000000.0;
      default: return tol;
    }
  }
}

internal static class Residues {
  internal const double Proton = 1.007276;

  internal static readonly char[] Letters = {
    'G', 'A', 'S', 'P', 'V', 'T', 'C', 'L', 'I', 'N', 'D', 'Q', 'K', 'E', 'M', 'H', 'F', 'R', 'Y', 'W'
  };
  // Residue masses (amino acid minus water): monoisotopic, then average.
  internal static readonly double[] Mono = {
    57.02146, 71.03711, 87.03203, 97.05276, 99.06841, 101.04768, 103.00919, 113.08406, 113.08406, 114.04293,
    115.02694, 128.05858, 128.09496, 129.04259, 131.04049, 137.05891, 147.06841, 156.10111, 163.06333, 186.07931
  };
  internal static readonly double[] Average = {
    57.0519, 71.0788, 87.0782, 97.1167, 99.1326, 101.1051, 103.1388, 113.1594, 113.1594, 114.1038,
    115.0886, 128.1307, 128.1741, 129.1155, 131.1926, 137.1411, 147.1766, 156.1875, 163.1760, 186.2132
  };

  internal static double[] ForMassType(int massType) {
    return massType == 1 ? Average : Mono;
  }
}

internal sealed class AtomState {
  internal char Letter;
  internal double Mass;
  internal int IteratedMod = -1;
  internal int IteratedTerminusMod = -1;
  internal int NlIndex;

  internal AtomState Copy() {
    return (AtomState)MemberwiseClone();
  }
}

/// <summary>
/// One residue position: the residues that fit it equally (for example I and L).
/// </summary>
internal sealed class CombinationState {
  internal readonly List<AtomState> Atoms = new List<AtomState>();
}

internal sealed class CombinationListState {
  internal readonly List<CombinationState> Combinations = new List<CombinationState>();
}

internal sealed class PeakState {
  internal double MoverZ;
  internal int Charge;
  internal double Area;
  internal int Index;
  // Singly charged mass, set by Prepare.
  internal double Mass;
}

internal sealed class QueryState {
  internal readonly double MoverZ;
  internal readonly int Charge;
  internal List<PeakState> Peaks = new List<PeakState>();
  internal bool Prepared;

  internal QueryState(double mz, int charge) {
    MoverZ = mz;
    Charge = charge;
  }

  internal int Polarity {
    get { return Charge < 0 ? -1 : 1; }
  }

  internal static int AbsCharge(int charge) {
    return charge == 0 ? 1 : Math.Abs(charge);
  }

  internal double NeutralMass {
    get { return MoverZ * AbsCharge(Charge) - Polarity * AbsCharge(Charge) * Residues.Proton; }
  }

  internal void AddPeak(double mz, int charge, double area, int index) {
    Peaks.Add(new PeakState { MoverZ = mz, Charge = charge, Area = area, Index = index });
    Prepared = false;
  }

  /// <summary>
  /// Brings every peak to its singly charged mass and sorts the peaks by it.
  /// </summary>
  internal void Prepare() {
    foreach (PeakState p in Peaks) {
      int z = AbsCharge(p.Charge);
      p.Mass = p.MoverZ * z - Polarity * (z - 1) * Residues.Proton;
    }
    Peaks = Peaks.OrderBy(p => p.Mass).ToList();
    Prepared = true;
  }
}

internal sealed class SolutionState {
  internal int Score;
  // The series the ladder is read as: B (nodes by rising mass) or Y (nodes by falling mass); the
  // residues always run from the N-terminal side.
  internal int Series;
  internal readonly List<PeakState> Nodes = new List<PeakState>();
  // Steps[k] lies between Nodes[k] and Nodes[k + 1].
  internal readonly List<CombinationState> Steps = new List<CombinationState>();

  /// <summary>
  /// One sequence tag for the ladder: the mass on its N-terminal side, its residues (alternatives
  /// in brackets) and the mass on its C-terminal side, both worked out from the query's precursor.
  /// </summary>
  internal List<string> Tags(QueryState q) {
    var tags = new List<string>();
    if (Steps.Count == 0 || q == null)
      return tags;
    double sum = 0;
    var seq = new StringBuilder();
    foreach (CombinationState c in Steps) {
      sum += c.Atoms[0].Mass;
      if (c.Atoms.Count == 1) {
        seq.Append(c.Atoms[0].Letter);
      } else {
        seq.Append('[');
        foreach (AtomState a in c.Atoms)
          seq.Append(a.Letter);
        seq.Append(']');
      }
    }
    double charge = q.Polarity * Residues.Proton;
    double nGap, cGap;
    if (Series == IonSeries.B) {
      nGap = Nodes[0].Mass - charge;
      cGap = q.NeutralMass - nGap - sum;
    } else {
      cGap = Nodes[Nodes.Count - 1].Mass - charge;
      nGap = q.NeutralMass - cGap - sum;
    }
    tags.Add(string.Format(CultureInfo.InvariantCulture, "{0:0.0000},{1},{2:0.0000}", nGap, seq, cGap));
    return tags;
  }
}

/// <summary>
/// Holds the solution a DenovoSolution wrapper was filled with.
/// </summary>
internal sealed class SolutionHolder {
  internal SolutionState Data = new SolutionState();
}

internal sealed class EngineState {
  internal const int ERR_NONE = 0, ERR_BAD_PARAMS = 1, ERR_NO_PARAMS = 2, ERR_NO_QUERY = 3,
                     ERR_PEAKS_NOT_PREPARED = 4, ERR_CIM_REFUSED = 5;

  internal int MassType;
  internal double PeptideTol;
  internal int PeptideTolUnits;
  internal double IonTol;
  internal int IonTolUnits;
  internal string Instrument = "";
  internal int EnzymeApply;
  internal bool ParamsSet;
  internal double ParentMass;

  private volatile bool finished_;
  private volatile int progress_;
  private List<SolutionState> solutions_ = new List<SolutionState>();
  private int lastError_;
  private string lastErrorString_ = "";

  internal bool IsFinished { get { return finished_; } }
  internal int Progress { get { return progress_; } }
  internal int LastError { get { return lastError_; } }
  internal string LastErrorString { get { return lastErrorString_; } }

  internal List<SolutionState> Solutions {
    get { lock (this) { return solutions_; } }
  }

  internal void SetError(int code, string message) {
    lastError_ = code;
    lastErrorString_ = message;
  }

  internal bool SetSearchParams(int massType, double pepTol, int pepTolUnits, double ionTol, int ionTolUnits,
                                string instrument, int enzymeApply) {
    if ((massType != 0 && massType != 1) || pepTol < 0 || !TolUnits.IsValid(pepTolUnits) || ionTol <= 0
        || !TolUnits.IsValid(ionTolUnits) || (enzymeApply != 0 && enzymeApply != 1)) {
      SetError(ERR_BAD_PARAMS, "Invalid search parameters");
      return false;
    }
    MassType = massType;
    PeptideTol = pepTol;
    PeptideTolUnits = pepTolUnits;
    IonTol = ionTol;
    IonTolUnits = ionTolUnits;
    Instrument = instrument ?? "";
    EnzymeApply = enzymeApply;
    ParamsSet = true;
    SetError(ERR_NONE, "");
    return true;
  }

  /// <summary>
  /// Runs the search on the calling thread; isFinished turns true when it ends, with or without
  /// solutions.
  /// </summary>
  internal void PutQuery(QueryState q) {
    progress_ = 0;
    finished_ = false;
    var found = new List<SolutionState>();
    try {
      if (!ParamsSet) {
        SetError(ERR_NO_PARAMS, "Search parameters have not been set");
      } else if (q == null) {
        SetError(ERR_NO_QUERY, "No query");
      } else if (!q.Prepared) {
        SetError(ERR_PEAKS_NOT_PREPARED, "The query peaks have not been prepared");
      } else {
        found = Search(q);
      }
    } finally {
      lock (this) {
        solutions_ = found;
      }
      progress_ = 100;
      finished_ = true;
    }
  }

  private List<SolutionState> Search(QueryState q) {
    ParentMass = q.NeutralMass;
    double precursor = ParentMass + q.Polarity * Residues.Proton;
    // No fragment can be heavier than the precursor, within the peptide tolerance.
    double limit = precursor + TolUnits.ToDaltons(PeptideTol, PeptideTolUnits, precursor);
    List<PeakState> peaks = q.Peaks.Where(p => p.Mass <= limit).ToList();
    double[] masses = Residues.ForMassType(MassType);
    double maxResidue = masses.Max();
    int n = peaks.Count;

    // best[i]: score of the best ladder that starts at peak i; next[i]: the peak after i on it.
    var best = new int[n];
    var next = new int[n];
    var step = new CombinationState[n];
    var hasIncoming = new bool[n];
    for (int i = n - 1; i >= 0; i--) {
      next[i] = -1;
      for (int j = i + 1; j < n; j++) {
        double gap = peaks[j].Mass - peaks[i].Mass;
        double tol = TolUnits.ToDaltons(IonTol, IonTolUnits, peaks[j].Mass);
        if (gap > maxResidue + tol)
          break;
        var comb = new CombinationState();
        double err = double.MaxValue;
        for (int r = 0; r < masses.Length; r++) {
          double e = Math.Abs(masses[r] - gap);
          if (e <= tol) {
            comb.Atoms.Add(new AtomState { Letter = Residues.Letters[r], Mass = masses[r] });
            err = Math.Min(err, e);
          }
        }
        if (comb.Atoms.Count == 0)
          continue;
        hasIncoming[j] = true;
        // Each matched step earns 10 points, and up to 10 more the closer it lies to the residue mass.
        int score = 10 + (int)Math.Round(10.0 * (1.0 - err / tol)) + best[j];
        if (score > best[i]) {
          best[i] = score;
          next[i] = j;
          step[i] = comb;
        }
      }
      progress_ = 90 * (n - i) / n;
    }

    var found = new List<SolutionState>();
    for (int i = 0; i < n; i++) {
      if (hasIncoming[i] || next[i] == -1)
        continue;
      var nodes = new List<PeakState>();
      var steps = new List<CombinationState>();
      for (int k = i; k != -1; k = next[k]) {
        nodes.Add(peaks[k]);
        if (next[k] != -1)
          steps.Add(step[k]);
      }
      // A ladder read upwards is a b series; read downwards it is a y series.
      var b = new SolutionState { Score = best[i], Series = IonSeries.B };
      b.Nodes.AddRange(nodes);
      b.Steps.AddRange(steps);
      var y = new SolutionState { Score = best[i], Series = IonSeries.Y };
      y.Nodes.AddRange(Enumerable.Reverse(nodes));
      y.Steps.AddRange(Enumerable.Reverse(steps));
      found.Add(b);
      found.Add(y);
    }
    // Best score first; OrderBy is stable, so equal scores keep the b reading first.
    return found.OrderByDescending(s => s.Score).ThenByDescending(s => s.Steps.Count).ToList();
  }
}

}
