/*
 * Parses a compact de novo spec string into a tree: one solution holding solution peaks, each with
 * ion peaks and with combinations of atoms. The parser walks the string once with a single
 * position index. 'S' opens a new solution peak, 'P' adds an ion peak to the current one, 'C'
 * opens a combination on it and 'A' adds an atom to the current combination, so the letters must
 * arrive in that nesting order. ms_denovo_sol reports the fragment series its peaks use by turning
 * each ion id into a mask with DenovoHelper and mapping that mask through ms_denovo2mascot.
 * ms_denovo2mascot maps between mask constants and fragment series types in both directions over
 * fourteen pairs and throws ArgumentException outside them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace quasanix.purifier_api.denovo
{
  /// <summary>
  /// Root of the parsed tree; its solution peaks keep the order in which the 'S' markers appeared.
  /// </summary>
  class ms_denovo_sol : IEnumerable<ms_denovo_solpeak>
  {
    private List<ms_denovo_solpeak> solutionPeaks_;

    public int Score
    {
      get;
      private set;
    }

    public ms_denovo_sol()
    {
      solutionPeaks_ = new List<ms_denovo_solpeak>();
    }

    internal void AddSolPeak(ms_denovo_solpeak peak)
    {
      solutionPeaks_.Add(peak);
    }

    public HashSet<long> GetIonsUsed()
    {
      // Each ion id becomes a one-bit mask, e.g. id 3 gives 1 << 3 = 8, which mascotIonNumber maps
      // to a fragment series. The set keeps each series once, however many peaks use it. An id
      // whose mask matches none of the known constants makes the call throw ArgumentException.
      HashSet<long> ionsUsed = new HashSet<long>();

      for (int i1 = 0; i1 < solutionPeaks_.Count; i1++)
      {
        ms_denovo_solpeak sp = solutionPeaks_[i1];
        for (int pind = 0; pind < sp.Peaks.Count; pind++)
        {
          ms_denovo_peak peak = sp.Peaks[pind];
          ionsUsed.Add((long)quasanix.purifier_api.denovo.ms_denovo2mascot.mascotIonNumber((uint)(DenovoHelper.GetDeNovoMaskFromID((int)peak.IonID))));
        }
      }
      return ionsUsed;
    }

    public int GetNumberOfSolutionPeaks()
    {
      return solutionPeaks_.Count;
    }

    public IEnumerator<ms_denovo_solpeak> GetEnumerator()
    {
      return solutionPeaks_.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return solutionPeaks_.GetEnumerator();
    }
  }

  public class ms_denovo_solpeak
  {
    /// <summary>
    /// Combs and Peaks return these lists themselves, so callers can change them in place.
    /// </summary>
    private List<ms_denovo_combination> combs_;
    private List<ms_denovo_peak> peaks_;

    public List<ms_denovo_combination> Combs
    {
      get { return combs_; }
    }

    public List<ms_denovo_peak> Peaks
    {
      get { return peaks_; }
    }

    public ms_denovo_solpeak()
    {
      combs_ = new List<ms_denovo_combination>();
      peaks_ = new List<ms_denovo_peak>();
    }

    internal void AddPeak(long ionID, long custID)
    {
      peaks_.Add(new ms_denovo_peak(ionID, custID));
    }

    internal void AddComb(ms_denovo_combination comb)
    {
      combs_.Add(comb);
    }
  }

  public class ms_denovo_combination
  {
    private List<ms_denovo_atom> atoms_;

    public List<ms_denovo_atom> Atoms
    {
      get { return atoms_; }
    }

    public ms_denovo_combination()
    {
      atoms_ = new List<ms_denovo_atom>();
    }

    internal void AddAtom(char res, long mod, long termmod, long nlidx)
    {
      atoms_.Add(new ms_denovo_atom(res, mod, termmod, nlidx));
    }
  }

  /// <summary>
  /// One residue with its modification, terminal modification and neutral loss index. The parser
  /// stores -1, -1 and 0 for these when the spec gives the residue alone.
  /// </summary>
  public class ms_denovo_atom
  {
    // residue
    private char res_;
    // modification
    private long mod_;
    // terminal modification
    private long termMod_;
    // name - value pair of neutral loss
    private long nlIdx_;

    public char Res
    {
      get
      {
        return res_;
      }
    }

    public long Mod
    {
      get
      {
        return mod_;
      }
    }

    public long TermMod
    {
      get
      {
        return termMod_;
      }
    }

    public long NlIdx
    {
      get
      {
        return nlIdx_;
      }
    }

    internal ms_denovo_atom(char res, long mod, long termMod, long nlIdx)
    {
      res_ = res;
      mod_ = mod;
      termMod_ = termMod;
      nlIdx_ = nlIdx;
    }
  }

  /// <summary>
  /// Pairs the ion id, which GetIonsUsed turns into a mask, with the custom id read from the same
  /// 'P' entry.
  /// </summary>
  public class ms_denovo_peak
  {
    private long ionID_;
    private long custID_;

    public long IonID
    {
      get
      {
        return ionID_;
      }
    }

    public long CustID
    {
      get
      {
        return custID_;
      }
    }

    public ms_denovo_peak(long ionID, long custID)
    {
      ionID_ = ionID;
      custID_ = custID;
    }
  }

  public class ms_denovo2mascot
  {
    /// <summary>
    /// Convert a de novo mask ion to a frag series ion type
    /// </summary>
    /// <param name="denovoMaskIon">The de novo mask ion</param>
    /// <returns></returns>
    public static msparser.ms_fragmentationrules.FRAG_SERIES_TYPE mascotIonNumber(long denovoMaskIon)
    {
      // Each mask constant is compared in turn. The first equal one decides the result, and a mask
      // that matches none of them reaches the throw below.
      if (denovoMaskIon == quasanix.denovo.denovo.MASK_A_ION)
        return msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_A_ION;
      if (denovoMaskIon == quasanix.denovo.denovo.MASK_AH2O_ION)
        return msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_AMINUSH2O_ION;
      if (denovoMaskIon == quasanix.denovo.denovo.MASK_ANH3_ION)
        return msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_AMINUSNH3_ION;
      if (denovoMaskIon == quasanix.denovo.denovo.MASK_B_ION)
        return msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_B_ION;
      if (denovoMaskIon == quasanix.denovo.denovo.MASK_BH2O_ION)
        return msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_BMINUSH2O_ION;
      if (denovoMaskIon == quasanix.denovo.denovo.MASK_BNH3_ION)
        return msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_BMINUSNH3_ION;
      if (denovoMaskIon == quasanix.denovo.denovo.MASK_C_ION)
        return msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_C_ION;
      if (denovoMaskIon == quasanix.denovo.denovo.MASK_Y_ION)
        return msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Y_ION;
      if (denovoMaskIon == quasanix.denovo.denovo.MASK_YH2O_ION)
        return msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_YMINUSH2O_ION;
      if (denovoMaskIon == quasanix.denovo.denovo.MASK_YNH3_ION)
        return msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_YMINUSNH3_ION;
      if (denovoMaskIon == quasanix.denovo.denovo.MASK_X_ION)
        return msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_X_ION;
      if (denovoMaskIon == quasanix.denovo.denovo.MASK_Z_ION)
        return msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Z_ION;
      if (denovoMaskIon == quasanix.denovo.denovo.MASK_Z1_ION)
        return msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Z1_ION;
      if (denovoMaskIon == quasanix.denovo.denovo.MASK_Z2_ION)
        return msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Z2_ION;
      throw new ArgumentException(string.Format("Unknown mask ion {0}", denovoMaskIon), "denovoMaskIon");
    }

    /// <summary>
    /// Convert a frag series ion to a denovo mask ion
    /// </summary>
    /// <param name="mascotIon">The frag series ion type, e.g. b ion, c ion</param>
    /// <returns></returns>
    public static long mascot2IonMask(msparser.ms_fragmentationrules.FRAG_SERIES_TYPE mascotIon)
    {
      // Covers the same fourteen series as mascotIonNumber; any other FRAG_SERIES_TYPE value
      // throws.
      switch (mascotIon)
      {
        case msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_A_ION:
          return quasanix.denovo.denovo.MASK_A_ION;
        case msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_AMINUSH2O_ION:
          return quasanix.denovo.denovo.MASK_AH2O_ION;
        case msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_AMINUSNH3_ION:
          return quasanix.denovo.denovo.MASK_ANH3_ION;
        case msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_B_ION:
          return quasanix.denovo.denovo.MASK_B_ION;
        case msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_BMINUSH2O_ION:
          return quasanix.denovo.denovo.MASK_BH2O_ION;
        case msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_BMINUSNH3_ION:
          return quasanix.denovo.denovo.MASK_BNH3_ION;
        case msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_C_ION:
          return quasanix.denovo.denovo.MASK_C_ION;
        case msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Y_ION:
          return quasanix.denovo.denovo.MASK_Y_ION;
        case msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_YMINUSH2O_ION:
          return quasanix.denovo.denovo.MASK_YH2O_ION;
        case msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_YMINUSNH3_ION:
          return quasanix.denovo.denovo.MASK_YNH3_ION;
        case msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_X_ION:
          return quasanix.denovo.denovo.MASK_X_ION;
        case msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Z_ION:
          return quasanix.denovo.denovo.MASK_Z_ION;
        case msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Z1_ION:
          return quasanix.denovo.denovo.MASK_Z1_ION;
        case msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Z2_ION:
          return quasanix.denovo.denovo.MASK_Z2_ION;
        default:
          throw new ArgumentException(string.Format("Unknown frag series {0}", mascotIon), "mascotIon");
      }
    }
  }
  /// <summary>
  /// Convert a de novo spec to a class representation
  /// </summary>
  class ms_denovo_specconverter
  {
    private ms_denovo_sol sol_;

    public ms_denovo_specconverter(string denovoSpec)
    {
      convert(denovoSpec);
    }

    /// <summary>
    /// Convert de novo spec into simple tree structures
    /// </summary>
    /// <param name="denovoSpec"></param>
    private void convert(string denovoSpec)
    {
      // A fresh tree is built on each call. peak and comb track the most recently opened solution
      // peak and combination, which later 'P', 'C' and 'A' entries attach to.
      sol_ = new ms_denovo_sol();
      int pos = 0;
      ms_denovo_solpeak peak = null;
      ms_denovo_combination comb = null;
      int len = denovoSpec.Length;
      // Any character other than S, P, C or A at the top of the loop is skipped.
      while (pos < len)
      {
        char c = denovoSpec[pos];
        if (c == 'S') // new solution peak
        {
          peak = new ms_denovo_solpeak();
          // No score _yet_
          sol_.AddSolPeak(peak);
          pos++;
        }
        else if (c == 'P') // ion peaks
        {
          // A peak entry is 'P', a digit run for the ion id, one separator of any kind, then a
          // digit run for the custom id. "P3,17" gives ion 3 and custom 17 and leaves pos on the
          // character after 17. An empty run, as in "P,17", makes Convert.ToInt64 throw
          // FormatException out of the constructor.
          pos++; // char P
          StringBuilder sb1 = new StringBuilder();
          StringBuilder sb2 = new StringBuilder();

          for ( ; pos < len; pos++)
          {
            c = denovoSpec[pos];
            if (!Char.IsDigit(c))
              break;

            sb1.Append(c);
          }
          // Steps over whatever character ended the first run, without checking which character it
          // is.
          pos++;
          for (; pos < len; pos++)
          {
            c = denovoSpec[pos];
            if (!Char.IsDigit(c))
              break;

            sb2.Append(c);
          }
          peak.AddPeak(Convert.ToInt64(sb1.ToString()), Convert.ToInt64(sb2.ToString()));
        }
        else if (c == 'C')
        {
          // A combination belongs to the latest solution peak; the atoms that follow go into it
          // until the next 'C'.
          comb = new ms_denovo_combination();
          peak.AddComb(comb);
          pos++;
        }
        else if (c == 'A')
        {
          // An atom is 'A' plus a residue character, optionally followed by ',' and three
          // comma-separated signed numbers for the modification, terminal modification and neutral
          // loss index.
          pos++; // skip A char
                  
          long mod = -1;
          long tmod = -1;
          long nl = 0;
          char res = denovoSpec[pos];

          // Trace for "AM,2,-1,0": pos sits on 'M' and the next character is ',', so pos jumps to
          // '2'. The three runs read "2", "-1" and "0", each time skipping the separator that
          // stopped the previous run, which gives mod 2, tmod -1 and nl 0.
          if (pos + 1 < len && denovoSpec[pos + 1] == ',')
          {
            pos++;
            pos++;
            StringBuilder sbmod = new StringBuilder();
            StringBuilder sbtmod = new StringBuilder();
            StringBuilder sbnl = new StringBuilder();
            for (; pos < len; pos++)
            {
              c = denovoSpec[pos];
              if (!(Char.IsDigit(c) || c == '-'))
                break;

              sbmod.Append(c);
            }
            pos++;
            for (; pos < len; pos++)
            {
              c = denovoSpec[pos];
              if (!(Char.IsDigit(c) || c == '-'))
                break;

              sbtmod.Append(c);
            }
            pos++;
            for (; pos < len; pos++)
            {
              c = denovoSpec[pos];
              if (!(Char.IsDigit(c) || c == '-'))
                break;

              sbnl.Append(c);
            }
            // Once the comma is present, all three numbers are required: an empty run, as in
            // "AM,2,,0", makes Convert.ToInt64 throw FormatException.
            mod = Convert.ToInt64(sbmod.ToString());
            tmod = Convert.ToInt64(sbtmod.ToString());
            nl = Convert.ToInt64(sbnl.ToString());
          }
          else
          {
            // Without a comma only the residue is consumed, so "AK" stores 'K' with the defaults
            // -1, -1 and 0.
            pos ++;
          }
          comb.AddAtom(res, mod, tmod, nl);
        }
        else
        {
          pos++;
        }
      }
    }

    /// <summary>
    /// Returns the tree the constructor built, the same instance on every call.
    /// </summary>
    public ms_denovo_sol GetDeNovoSol()
    {
      return sol_;
    }
  }
}
