using quasanix.denovo;
using quasanix.purifier_api.legacy;
using quasanix.purifier_api.Sequence;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;
using quasanix.msparser;
using quasanix.purifier_api.config;

namespace quasanix.purifier_api.denovo
{
  /// <summary>
  /// DeNovo Converter
  /// </summary>
  public class ms_denovo_converter
  {
    private ms_denovo_params srchParams_;
    private MascotConfigFiles configuration_;

    /// <summary>
    /// Amino Acid Sequences
    /// </summary>
    /// <example>
    /// AA(1) => SK
    /// AA(2,3) => S*2K
    /// AA(3,3) => S*3 K
    /// </example>
    private PurifierSequence allAAs_;

    /// <summary>
    /// Multi Map relating the Residue key for options for a particular Residue
    /// </summary>
    /// <example>
    /// 'S' => 
    ///     [0] 'S'
    ///     [1] 'S*' (Phosphorylated)
    /// </example>
    private MultiMap<string, PurifierAminoAcid> aaMap_;

    /// <summary>
    /// Gets the amino acid map.
    /// </summary>
    /// <value>
    /// The amino acid map.
    /// </value>
    public MultiMap<string, PurifierAminoAcid> AminoAcidMap
    {
      get { return aaMap_; }
    }

    /// <summary>
    /// Gets the search parameters.
    /// </summary>
    /// <value>
    /// The search parameters.
    /// </value>
    public ms_denovo_params SearchParameters
    {
      get { return srchParams_; }
    }

    /// <summary>
    /// Gets the configuration files.
    /// </summary>
    /// <value>
    /// The configuration files.
    /// </value>
    public MascotConfigFiles ConfigurationFiles
    {
      get { return configuration_; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ms_denovo_converter"/> class.
    /// </summary>
    /// <param name="configuration">specifies the mascot configuration files to use.</param>
    /// <param name="srchParams">specifies the de novo search parameters.</param>
    /// <example>
    /// // Instantiate a denovo converter.
    /// MascotConfigFiles configFiles = new MascotConfigFiles(&quot;unimod.xml&quot;, &quot;monoisotopic_release.xml&quot;, &quot;Human.fasta&quot;);
    /// ms_denovo_converter converter = new ms_denovo_converter(configFiles, new ms_denovo_params());
    /// </example>
    public ms_denovo_converter(MascotConfigFiles configuration, ms_denovo_params srchParams)
    {
      // The residue table and the map are built once here from the parameters as they are now, so
      // later changes to srchParams_ are not seen by this converter.
      configuration_ = configuration;
      srchParams_ = srchParams;
      var modRes = new ModdedResidues(configuration_);
      allAAs_ = modRes.MakeModdedResidues(srchParams_);
      createAminoMap();
    }

    /// <summary>
    /// Convert to purifier.
    /// </summary>
    /// <param name="denovo">The denovo.</param>
    /// <param name="sol">The sol.</param>
    /// <param name="query">The query.</param>
    /// <param name="peakListID">The peak list identifier.</param>
    /// <param name="sln">The slnsource.</param>
    /// <returns>A solution</returns>
    /// <example>
    /// //Convert a denovdeovo solution to a purifier solution.
    /// ms_denovo_solution solution = converter.ConvertToPurifier(denovo, 0, query, 1);
    /// </example>
    public ms_denovo_solution ConvertToPurifier(DenovoEngine denovo, int sol, DenovoQuery query, int peakListID, DenovoSolution sln = null)
    {
      // A caller-supplied solution is used as is and the engine is not asked; note that the using
      // block disposes it either way, so the caller must not reuse it afterwards.
      using (var solution = sln ?? new DenovoSolution())
      {
        // With a caller-supplied solution, sol is ignored and the engine lookup is skipped.
        if (sln != null || denovo.getSolution(sol, solution))
        {
          var ms_solution = new ms_denovo_solution(peakListID);
          VectorString allTags_ = solution.getAllTags(query);
          if (allTags_ != null && allTags_.Count > 0)
          {
            var tags = new ms_denovo_tags(peakListID);
            // Tags are copied into the purifier record in the order the engine reports them.
            for (int j = 0; j < allTags_.Count; j++)
            {
              tags.Add(new ms_denovo_tag(allTags_[j]));
            }
            ms_solution.SetAllTags(tags);
          }

          ms_solution.setCharge(query.getCharge());
          // Both terminus flags are always 1 for de novo solutions, whatever the sequence.
          ms_solution.SetCTerm(1);
          ms_solution.SetDenovoSpec(solution.ConvertToSpecString());

          ms_solution.SetEnzyme(denovo.isEnzyme() ? ENZYME_APPLY_TYPE.CLE_APPLY_CLE : ENZYME_APPLY_TYPE.CLE_IGNORE);
          // The full and short sequences are derived from the spec string just stored, so
          // SetDenovoSpec must come before this call.
          var combs = ConvertSequences(ms_solution.GetDenovoSpec());
          ms_solution.SetFullSeq(combs.FullSequence);

          ms_solution.SetNTerm(1);
          ms_solution.SetScore(solution.getScore());
          ms_solution.SetShortSeq(combs.ShortSequence);
          ms_solution.SetUseEtags(srchParams_.GetERRORTOLERANTTAG());
          return ms_solution;
        }
        // Only reached when the engine has no solution at index sol; the message reports the
        // solution count as the bound.
        throw new IndexOutOfRangeException(string.Format("Index {0} was outside the bounds of the array {1}", sol, denovo.getNumberOfSolutions()));
      }
    }

    /// <summary>
    /// Converts a de novo solution to its specification string.
    /// </summary>
    /// <param name="denovo">The denovo.</param>
    /// <param name="sol">The solution index.</param>
    /// <returns>The solution specification string.</returns>
    public string ConvertToSpecString(DenovoEngine denovo, int sol)
    {
      var solution = new DenovoSolution();
      if (denovo.getSolution(sol, solution))
      {
        return solution.ConvertToSpecString();
      }
      // Thrown when the engine has no solution at index sol.
      throw new IndexOutOfRangeException();
    }

    /// <summary>
    /// Converts the specific symbols to sequence format (for being opened help in 
    /// Text viewer).
    /// </summary>
    /// <param name="spec">the solution specification string.</param>
    /// <returns></returns>
    /// <example>
    /// //e.g. LE(196.147)S*(166.999-80)AK -> LE(I/L)S*AK
    /// PurifierDenovoCombs combs = converter.ConvertSequences(solution.GetDenovoSpec());
    /// </example>
    public PurifierDenovoCombs ConvertSequences(string spec)
    {
      ms_denovo_specconverter deNovoSpec = new ms_denovo_specconverter(spec);
      return ConvertSequences(deNovoSpec.GetDeNovoSol());
    }

    internal PurifierDenovoCombs ConvertSequences(ms_denovo_sol solution)
    {
      return localConvertSequences(solution);
    }

    private PurifierDenovoCombs localConvertSequences(ms_denovo_sol solution)
    {
      PurifierDenovoCombs combs = new PurifierDenovoCombs();
      foreach (var combination in solution)
      {
        PurifierDenovoComb comb = new PurifierDenovoComb();
        comb.Sequence = convertCombinations(combination.Combs);
        combs.Add(comb);
      }
      return combs;
    }

    /// <summary>
    /// Each combination becomes one position in the result, holding every amino acid that matched
    /// its atoms.
    /// </summary>
    private PurifierSequence convertCombinations(List<ms_denovo_combination> combinations)
    {
      PurifierSequence result = new PurifierSequence();
      foreach (var com in combinations)
      {
        PurifierAminoAcids subSeq = new PurifierAminoAcids();
        foreach (var atom in com.Atoms)
        {
          // Mod and TermMod are zero-based indexes into the variable modifications; negative means
          // none. A residue modification takes precedence over a terminal one.
          bool IsModified = atom.Mod >= 0;
          bool IsTerminallyModified = false;
          if (!IsModified && atom.TermMod >=0)
          {
            IsTerminallyModified = true;
          }

          // Residues missing from the map are dropped silently, so the position can end up shorter
          // than the atom list.
          string res = atom.Res.ToString() ?? "";
          if (this.aaMap_.ContainsKey(res))
          {
            foreach (var aa in aaMap_[res])
            {
              var isModified = aa.IsModified;
              // An unmodified atom takes the first map entry, modified or not; a modified atom
              // only considers modified entries.
              if (isModified || !IsModified)
              {
                if (IsModified)
                {
                  // The +1 maps the zero-based atom index to the one-based parameter index, e.g.
                  // Mod 0 -> GetVarModsName(1).
                  string varModification = this.srchParams_.GetVarModsName((int)atom.Mod + 1);
                  if (this.configuration_.ModFile.getModificationByName(varModification).GetCleanTitle() != aa.ModifiedName)
                  {
                    continue;
                  }
                }
                else if (IsTerminallyModified)
                {
                  // A copy is modified so the shared map entry stays untouched; if the terminal
                  // mod is not found, the plain residue is added instead.
                  PurifierAminoAcid newAA = new PurifierAminoAcid(aa);
                  if (ApplyTerminalModification(atom, newAA, false))
                  {
                    subSeq.Add(newAA);
                    break;
                  }
                }
                subSeq.Add(aa);
                break;
              }
            }
          }
        }
        result.AddToBack(subSeq);
      }
      return result;
    }

    /// <summary>
    /// Applies the terminal modification.
    /// </summary>
    /// <param name="atom">the atom.</param>
    /// <param name="aa">the amino acid.</param>
    /// <param name="useCleanTitle">if true, the clean title is used.</param>
    /// <returns>true if the modification was found.</returns>
    /// <example>
    /// PurifierAminoAcid newAA = new PurifierAminoAcid(aa);
    /// converter.ApplyTerminalModification(atom, newAA, false);
    /// </example>
    public bool ApplyTerminalModification(ms_denovo_atom atom, PurifierAminoAcid aa, bool useCleanTitle)
    {
      if (atom != null && aa != null && atom.TermMod >= 0)
      {
        // TermMod is zero-based, GetVarModsName is one-based, e.g. TermMod 2 -> index 3.
        string varModification = this.srchParams_.GetVarModsName((int)atom.TermMod + 1);
        ms_modification mod = this.configuration_.ModFile.getModificationByName(varModification);
        if (mod != null)
        {
          // Only the first monoisotopic neutral loss is applied, or 0 when the modification has
          // none.
          aa.Modify(useCleanTitle ? mod.GetCleanTitle() : varModification, mod.getDelta(MASS_TYPE.MASS_TYPE_MONO), 0, mod.getNeutralLoss(MASS_TYPE.MASS_TYPE_MONO).Count > 0 ? mod.getNeutralLoss(MASS_TYPE.MASS_TYPE_MONO)[0] : 0);
          return true;
        }
        return false;
      }
      return false;
    }

    /// <summary>
    /// Creates the amino map.
    /// </summary>
    /// <remarks>
    /// Creates a multi key dictionary, for the given amino acid index.
    /// </remarks>
    /// <example>
    /// [0] => 'P' => P
    ///             => P* (phosphorylated)
    /// [1] => 'K' => K
    /// </example>
    private void createAminoMap()
    {
      aaMap_ = new MultiMap<string, PurifierAminoAcid>();
      int numAA = allAAs_.Count();
      for (int i = 0; i < numAA; ++i)
      {
        // Only the first entry of each position is mapped, keyed by its residue; entries sharing a
        // residue collect under one key.
        PurifierAminoAcid item = allAAs_[i][0];
        aaMap_.Add(item.Residue, item);
      }
    }

  }
}
