using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using quasanix.msparser;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Rover;
using PurifierApiExtensionMethods;
using quasanix.denovo;

namespace quasanix.purifier_api.denovo
{
  /// <summary>
  /// De Novo search parameters
  /// </summary>
  public class ms_denovo_params :INotifyPropertyChanged
  {
    /// <summary>
    /// Specifies the enzyme type
    /// </summary>
    public enum EnzymeType_e
    {
      /// <summary>
      /// Specific digest according to the enzyme selected.
      /// </summary>
      SPECIFIC = 1,
      /// <summary>
      /// No enzyme
      /// </summary>
      NON_SPECIFIC = 2,
      /// <summary>
      /// Combination of specific following non-specific digest
      /// </summary>
      NON_SPECIFIC_AND_SPECIFIC = 3
    };

    /// <summary>
    /// Fields are internal so Initialise can load them without raising PropertyChanged.
    /// </summary>
    internal bool missOnePeak_;
    internal int denovoSolutions_;
    internal bool showComplement_;
    internal EnzymeType_e enzymeType_;
    internal bool errorTolTag_;

    internal int clrSuggestSeq_;
    internal string instrument_;
    internal string enzyme_;
    internal int pfa_;
    internal double tol_;
    internal string tolu_;
    internal double itol_;
    internal string itolu_;
    private bool useJCode_;
    private bool useOCode_;
    private bool useUCode_;
    internal ms_denovo_modifications modifications_;

    /// <summary>
    /// Attempt to find ions missing one peak.
    /// </summary>
    public bool MissOnePeak
    { 
      get { return missOnePeak_; } 
      set {
        if (value != missOnePeak_)
        {
          missOnePeak_ = value;
          RaisePropertyChanged("MissOnePeak");
        }
      }
    }
    /// <summary>
    /// Specifies the maximum number of Denovo solutions.
    /// </summary>
    public int MaxDenovoSolutions {
      get { return denovoSolutions_; }
      set
      {
        if (denovoSolutions_ != value)
        {
          denovoSolutions_ = value;
          RaisePropertyChanged("MaxDenovoSolutions");
        }
      }
    }
    /// <summary>
    /// if true, shows the complement.
    /// </summary>
    public bool ShowComplement {
      get { return showComplement_; } 
      set {
        if (showComplement_ != value)
        {
          showComplement_ = value;
          RaisePropertyChanged("ShowComplement");
        }
      }
    }

    /// <summary>
    /// Gets the type of the enzyme.
    /// </summary>
    /// <value>
    /// The type of the enzyme.
    /// </value>
    public EnzymeType_e EnzymeType {
      get { return enzymeType_; }
      set
      {
        if (enzymeType_ != value)
        {
          enzymeType_ = value;
          RaisePropertyChanged("EnzymeType");
        }
      }
    }
    /// <summary>
    /// if true, error tolerant tags are used.
    /// </summary>
    public bool ErrorTolTag {
      get { return errorTolTag_; }
      set
      {
        if (errorTolTag_ != value)
        {
          errorTolTag_ = value;
          RaisePropertyChanged("ErrorTolTag");
        }
      }
    }
    /// <summary>
    /// Gets or sets the clr suggest sequence.
    /// </summary>
    /// <value>
    /// The clr suggest sequence.
    /// </value>
    public int ClrSuggestSeq {
      get { return clrSuggestSeq_; }
      set
      {
        if (clrSuggestSeq_ != value)
        {
          clrSuggestSeq_ = value;
          RaisePropertyChanged("ClrSuggestSeq");
        }
      }
    }
    /// <summary>
    /// Gets or sets the instrument.
    /// </summary>
    /// <value>
    /// The instrument.
    /// </value>
    public string Instrument
    {
      get { return instrument_; }
      set
      {
        if (instrument_ != value)
        {
          instrument_ = value;
          RaisePropertyChanged("Instrument");
        }
      }
    }
    /// <summary>
    /// Gets or sets the enzyme.
    /// </summary>
    /// <value>
    /// The enzyme.
    /// </value>
    public string Enzyme
    {
      get { return enzyme_; }
      set
      {
        if (enzyme_ != value)
        {
          enzyme_ = value;
          RaisePropertyChanged("Enzyme");
        }
      }
    }

    /// <summary>
    /// Gets or sets the PFA.
    /// </summary>
    /// <value>
    /// The PFA.
    /// </value>
    public int PFA
    {
      get { return pfa_; }
      set
      {
        if (pfa_ != value)
        {
          pfa_ = value;
          RaisePropertyChanged("PFA");
        }
      }
    }

    /// <summary>
    /// Gets or sets the tol.
    /// </summary>
    /// <value>
    /// The tol.
    /// </value>
    public double Tol
    {
      get { return tol_; }
      set
      {
        if (tol_ != value)
        {
          tol_ = value;
          RaisePropertyChanged("Tol");
        }
      }
    }

    /// <summary>
    /// Gets or sets the tolerance u.
    /// </summary>
    /// <value>
    /// The tolerance u. Defaults to Da if the current value does not have a 
    /// corresponding enumeration value.
    /// </value>
    public TOL_UNITS TolU
    {
      get
      {
        // Null, blank and unrecognised unit strings all fall through to the warning and resolve to
        // Da; the stored string itself is left unchanged.
        if (!tolu_.IsNullOrWhiteSpace())
        {
          if (tolu_.EqualsIgnoreCase(TOL_UNITS.Da.ToDisplayString()))
          {
            return (   TOL_UNITS.Da);
          }
          else if (tolu_.EqualsIgnoreCase(TOL_UNITS.FM.ToDisplayString()))
          {
            return (TOL_UNITS.FM);
          }
          else if (tolu_.EqualsIgnoreCase(TOL_UNITS.MMU.ToDisplayString()))
          {
            return (TOL_UNITS.MMU);
          }
          else if (tolu_.EqualsIgnoreCase(TOL_UNITS.PCT.ToDisplayString()))
          {
            return (TOL_UNITS.PCT);
          }
          else if (tolu_.EqualsIgnoreCase(TOL_UNITS.PPM.ToDisplayString()))
          {
            return (TOL_UNITS.PPM);
          }
        }
        var err_msg = ErrorCodes_e.ERR_UNKNOWN_UNIT_USING_DEFAULT.GetErrorString(tolu_, TOL_UNITS.Da.ToDisplayString());
        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.WRN, ms_loggingmonitor.Source_e.PEPTIDE_PARSER, 262946, err_msg, 0, "E:\\build_2.7.1\\workdir\\purifier-proj\\purifier\\src\\PurifierApi\\Denovo\\ms_denovo_params.cs", 229);
        return  (TOL_UNITS.Da);
      }
      set
      {
        // The unit is stored as its display string, so the comparison and the getter both work on
        // that text.
        if (tolu_ != value.ToDisplayString())
        {
          tolu_ = value.ToDisplayString();
          RaisePropertyChanged("TolU");
        }
      }
    }

    /// <summary>
    /// Gets or sets the fragment tolerance.
    /// </summary>
    /// <value>
    /// The itol.
    /// </value>
    public double Itol
    {
      get { return itol_; }
      set
      {
        if (itol_ != value)
        {
          itol_ = value;
          RaisePropertyChanged("Itol");
        }
      }
    }
    /// <summary>
    /// Gets or sets the ItolU.
    /// </summary>
    /// <value>
    /// The ItolU. Defaults to Da if the current value does not have a 
    /// corresponding enumeration value.
    /// </value>
    public TOL_UNITS ItolU 
    {
      get {
        // Same matching and Da fallback as TolU, applied to the fragment unit.
        if (!itolu_.IsNullOrWhiteSpace())
        {
          if (itolu_.EqualsIgnoreCase(TOL_UNITS.Da.ToDisplayString()))
          {
            return (TOL_UNITS.Da);
          }
          else if (itolu_.EqualsIgnoreCase(TOL_UNITS.FM.ToDisplayString()))
          {
            return (TOL_UNITS.FM);
          }
          else if (itolu_.EqualsIgnoreCase(TOL_UNITS.MMU.ToDisplayString()))
          {
            return (TOL_UNITS.MMU);
          }
          else if (itolu_.EqualsIgnoreCase(TOL_UNITS.PCT.ToDisplayString()))
          {
            return (TOL_UNITS.PCT);
          }
          else if (itolu_.EqualsIgnoreCase(TOL_UNITS.PPM.ToDisplayString()))
          {
            return (TOL_UNITS.PPM);
          }
        }
        var err_msg = ErrorCodes_e.ERR_UNKNOWN_UNIT_USING_DEFAULT.GetErrorString(itolu_, TOL_UNITS.Da.ToDisplayString());
        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.WRN, ms_loggingmonitor.Source_e.PEPTIDE_PARSER, 262946, err_msg, 0, "E:\\build_2.7.1\\workdir\\purifier-proj\\purifier\\src\\PurifierApi\\Denovo\\ms_denovo_params.cs", 274);
        return (TOL_UNITS.Da);
      }
      set
      {
        if (itolu_ != value.ToDisplayString())
        {
          itolu_ = value.ToDisplayString();
          RaisePropertyChanged("ItolU");
        }
      }
    }

    /// <summary>
    /// Sets the ItolU as a string value.
    /// </summary>
    /// <param name="units">the units value.</param>
    public void SetITolU(string units)
    {
      // Stores the raw string without checking it or raising PropertyChanged; an unknown value is
      // reported only when ItolU is read.
      itolu_ = units;
    }

    /// <summary>
    /// Sets the TolU as a string value.
    /// </summary>
    /// <param name="units">the units value.</param>
    public void SetTolU(string units)
    {
      // Stores the raw string without checking it or raising PropertyChanged; an unknown value is
      // reported only when TolU is read.
      tolu_ = units;
    }

    /// <summary>
    /// Gets or sets a value indicating whether [use j code].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [use j code]; otherwise, <c>false</c>.
    /// </value>
    public bool IsUseJCode
    { 
      get { return useJCode_; }
      set
      {
        if (useJCode_ != value)
        {
          useJCode_ = value;
          RaisePropertyChanged("IsUseJCode");
        }
      }
    }
    /// <summary>
    /// Gets or sets a value indicating whether [use o code].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [use o code]; otherwise, <c>false</c>.
    /// </value>
    public bool IsUseOCode {
      get { return useOCode_; }
      set
      {
        if (useOCode_ != value)
        {
          useOCode_ = value;
          RaisePropertyChanged("IsUseOCode");
        }
      }
    }
    /// <summary>
    /// Gets or sets a value indicating whether [use u code].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [use u code]; otherwise, <c>false</c>.
    /// </value>
    public bool IsUseUCode {
      get { return useUCode_; }
      set
      {
        if (useUCode_ != value)
        {
          useUCode_ = value;
          RaisePropertyChanged("IsUseUCode");
        }
      }
    }

    /// <summary>
    /// Gets or sets the modifications.
    /// </summary>
    /// <value>
    /// The modifications.
    /// </value>
    internal ms_denovo_modifications Modifications 
    {
      get {return this.modifications_; }
      set
      {
        if (this.modifications_ != value)
        {
          bool modificationsChanged = false;
          // A change is reported when exactly one side is null, when the counts differ, or when a
          // name in the new set is missing from the old.
          if ((value == null && modifications_ != null) || (modifications_ == null && value != null))
          {
            modificationsChanged = true;
          }
          else if (modifications_ != null && value != null)
          {
            if (this.modifications_.GetFixedModsCount() != value.GetFixedModsCount())
            {
              modificationsChanged = true;
            }
            else if (this.modifications_.GetVarModsCount() != value.GetVarModsCount())
            {
              modificationsChanged = true;
            }
            else
            {
              // Names are compared as sets, so a reorder or a duplicate swap with equal counts is
              // not seen as a change.
              var fixed_mods = new HashSet<string>();
              var var_mods= new HashSet<string>();
              for(int i = 1; i <= this.modifications_.GetVarModsCount(); i++)
              {
                var_mods.Add(GetVarModsName(i));
              }
              for (int i = 1; i <= value.GetVarModsCount(); ++i)
              {
                if (!var_mods.Contains(value.GetVarModName(i)))
                {
                  modificationsChanged = true;
                  break;
                }
              }
              if (!modificationsChanged)
              {
                for (int i = 1; i <= this.modifications_.GetFixedModsCount(); i++)
                {
                  fixed_mods.Add(GetFixedModsName(i));
                }
                for (int i = 1; i <= value.GetFixedModsCount(); ++i)
                {
                  if (!fixed_mods.Contains(value.GetFixedModName(i)))
                  {
                    modificationsChanged = true;
                    break;
                  }
                }
              }
            }
          }

          // The new instance is always stored, even when no notification is raised.
          this.modifications_ = value;
          if (modificationsChanged)
          {
            RaisePropertyChanged("Modifications");
          }
        }
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ms_denovo_params"/> class.
    /// </summary>
    /// <param name="xml">The xml.</param>
    public ms_denovo_params(string xml)
    {
      Initialise(xml);
    }

    /// <summary>
    /// Initialises the specified XML.
    /// </summary>
    /// <param name="xml">The XML.</param>
    internal void Initialise(string xml)
    {
      // An empty or blank string leaves every field at its default, e.g. MaxDenovoSolutions is
      // then 0, not 10.
      if (!string.IsNullOrWhiteSpace(xml))
      {
        using (var reader = XmlReader.Create(new StringReader(xml)))
        {
          if (reader.ReadToFollowing("denovotagTab"))
          {
            int temp;
            if (Int32.TryParse(reader.GetAttribute("clrSuggestSeq"), out temp))
            {
              this.clrSuggestSeq_ = temp;
            }
            // Boolean attributes are assigned even when absent, so a missing attribute overwrites
            // the field with what GetBooleanValue returns for null.
            this.errorTolTag_ = MSUtils.GetBooleanValue(reader.GetAttribute("ErrorTag"));
            if (Int32.TryParse(reader.GetAttribute("EnzymeType"), out temp))
            {
              // The value is cast without a range check, so an integer outside 1..3 is stored as
              // is.
              this.enzymeType_ = (EnzymeType_e)temp;
            }
            this.showComplement_ = MSUtils.GetBooleanValue(reader.GetAttribute("ShowComplement"));
            if (Int32.TryParse(reader.GetAttribute("DenovoSolutions"), out temp))
            {
              this.denovoSolutions_ = temp;
            }
            else
            {
              // A missing or unparsable DenovoSolutions attribute defaults to 10 solutions.
              this.denovoSolutions_ = 10;
            }
            this.missOnePeak_ = MSUtils.GetBooleanValue(reader.GetAttribute("MissOnePeak"));
            this.useJCode_ = reader.GetAttribute("UseJCode").ToBool();
            this.useOCode_ = reader.GetAttribute("UseOCode").ToBool();
            this.useUCode_ = reader.GetAttribute("UseUCode").ToBool();
            // ReadToDescendant only searches inside denovotagTab, so SearchOptions and
            // Modifications must be nested in that order.
            if (reader.ReadToDescendant("SearchOptions"))
            {
              instrument_ = reader.GetAttribute("Instrument");
              enzyme_ = reader.GetAttribute("Enzyme");
              // A failed parse sets pfa_ to 0; the Base64 tolerances are left as
              // ConvertBase64ToDouble leaves them on failure.
              Int32.TryParse(reader.GetAttribute("Missed"),out pfa_);
              MSUtils.ConvertBase64ToDouble(reader.GetAttribute("FragTol"), out itol_);
              MSUtils.ConvertBase64ToDouble(reader.GetAttribute("PepTol"), out tol_);
              itolu_ = reader.GetAttribute("FragUnit");
              tolu_ = reader.GetAttribute("PepUnit");
              if (reader.ReadToDescendant("Modifications"))
              {
                // Any existing modifications are replaced, and the ICAT flag is set only here.
                modifications_ = new ms_denovo_modifications(MSUtils.GetBooleanValue(reader.GetAttribute("ICAT")));
                using (var subtreeReader = reader.ReadSubtree())
                {
                  while (subtreeReader.Read())
                  {
                    if (subtreeReader.NodeType == XmlNodeType.Element && subtreeReader.Name == "Mod")
                    {
                      // Only the exact lowercase type "fix" marks a fixed modification; anything
                      // else is variable.
                      this.modifications_.AddModification("fix".Equals(subtreeReader.GetAttribute("type")) ? true : false,
                        subtreeReader.GetAttribute("Name"));
                    }
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Gets the missone peak.
    /// </summary>
    /// <returns>Returns <see cref="MissOnePeak"/>.</returns>
    /// <example>
    /// <code>
    /// bool missOnePeak = param.GetMISSONEPEAK();
    /// </code>
    /// </example>
    public bool GetMISSONEPEAK()
    {
      return MissOnePeak;
    }
    /// <summary>
    /// Gets the maximum solutions.
    /// </summary>
    /// <returns>Returns <see cref="MaxDenovoSolutions"/>.</returns>
    /// <example>
    /// <code>
    /// int maxSolutions = param.GetMAXSOLUTIONS();
    /// </code>
    /// </example>
    public int GetMAXSOLUTIONS()
    {
      return MaxDenovoSolutions;
    }
    /// <summary>
    /// Gets the show complement.
    /// </summary>
    /// <returns>Returns <see cref="ShowComplement"/>.</returns>
    /// <example>
    /// <code>
    /// bool showComplement = param.GetSHOWCOMPLEMENT();
    /// </code>
    /// </example>
    public bool GetSHOWCOMPLEMENT()
    {
      return ShowComplement;
    }
    /// <summary>
    /// Gets the type of the enzyme.
    /// </summary>
    /// <returns>Returns <see cref="EnzymeType"/>.</returns>
    /// <example>
    /// <code>
    /// EnzymeType_e enzymeType = param.GetENZYMETYPE();
    /// </code>
    /// </example>
    public EnzymeType_e GetENZYMETYPE()
    {
      return EnzymeType;
    }
    /// <summary>
    /// Gets the cle.
    /// </summary>
    /// <returns>Returns <see cref="Enzyme"/>.</returns>
    /// <example>
    /// <code>
    /// string enzymeName = param.GetCLE();
    /// </code>
    /// </example>
    public string GetCLE()
    {
      return Enzyme;
    }
    /// <summary>
    /// Gets the error tolterant tag.
    /// </summary>
    /// <returns>Returns <see cref="ErrorTolTag"/></returns>
    /// <example>
    /// <code>
    /// bool isErrorTolerant = param.GetERRORTOLERANTTAG();
    /// </code>
    /// </example>
    public bool GetERRORTOLERANTTAG()
    {
      return ErrorTolTag;
    }
    /// <summary>
    /// Gets the number of fixed modifications.
    /// </summary>
    /// <returns>Returns the number of fixed modifications.</returns>
    /// <example>
    /// <code>
    /// Console.WriteLine("Number of modifications: {0}", param.GetNUMFIXEDMODS());
    /// </code>
    /// </example>
    public int GetNUMFIXEDMODS()
    {
      if (modifications_ != null)
      {
        return modifications_.GetFixedModsCount();
      }
      return 0;
    }
    /// <summary>
    /// Gets the number of variable modifications.
    /// </summary>
    /// <returns>Returns the number of variable modifications.</returns>
    /// <example>
    /// <code>
    /// Console.WriteLine("Number of variable modifications: {0}", param.GetNUMVARMODS());
    /// </code>
    /// </example>
    public int GetNUMVARMODS()
    {
      if (modifications_ != null)
      {
        return modifications_.GetVarModsCount();
      }
      return 0;
    }
    /// <summary>
    /// Gets the name of the fixed modifications.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns>Returns the fixed modification name for the given index value.</returns>
    /// <example>
    /// <code>
    /// Console.WriteLine("Fixed Modification: {0}", param.GetFixedModsName(1));
    /// </code>
    /// </example>
    public string GetFixedModsName(int index)
    {
      // Indexes are one-based within the fixed list; out of range or no modifications returns
      // null.
      if ((modifications_ != null) && (index <= modifications_.GetFixedModsCount()) && (index >= 1))
      {
        return modifications_.GetFixedModName(index);
      }
      return null;
    }
    /// <summary>
    /// Gets the name of the variable modification.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns>Returns the variable modification name for the given index value.</returns>
    /// <example>
    /// <code>
    /// Console.WriteLine("Variable Modification: {0}", param.GetVarModsName(1));
    /// </code>
    /// </example>
    public string GetVarModsName(int index)
    {
      // Indexes are one-based within the variable list; out of range or no modifications returns
      // null.
      if ((modifications_ != null) && (index <= modifications_.GetVarModsCount()) && (index >= 1))
      {
        return modifications_.GetVarModName(index);
      }
      return null;
    }
    /// <summary>
    /// Gets the icat.
    /// </summary>
    /// <returns>Returns if the solution is an ICAT solution.</returns>
    /// <example>
    /// <code>
    /// bool isICAT = param.GetICAT();
    /// </code>
    /// </example>
    public bool GetICAT()
    {
      return (modifications_ != null && modifications_.IsICAT());
    }
    /// <summary>
    /// Gets the instrument.
    /// </summary>
    /// <returns>Returns <see cref="Instrument"/>.</returns>
    /// <example>
    /// <code>
    /// Console.WriteLine("Instrument: {0}", param.GetINSTRUMENT());
    /// </code>
    /// </example>
    public string GetINSTRUMENT()
    {
      return Instrument;
    }
    /// <summary>
    /// Gets the it mods.
    /// </summary>
    /// <returns>Returns a comma delimited string containing the variable site modifications.</returns>
    /// <example>
    /// <code>
    /// Console.WriteLine("IT Mods: {0}", param.GetIT_MODS());
    /// </code>
    /// </example>
    public string GetIT_MODS()
    {
      return getModsCSVStr(true);
    }

    private string getModsCSVStr(bool var)
    {
      var numMods = var ? GetNUMVARMODS() : GetNUMFIXEDMODS();
      StringBuilder sb = new StringBuilder();
      for (int i = 1; i <= numMods; i++)
      {
        var modName = var ? GetVarModsName(i) : GetFixedModsName(i);
        // Blank names are skipped so the list never holds empty entries or doubled commas, e.g.
        // "A,B".
        if (!string.IsNullOrWhiteSpace(modName))
        {
          if (sb.Length > 0)
          {
            sb.Append(",");
          }
          sb.Append(modName);
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// Gets the fragment tolerance.
    /// </summary>
    /// <returns> Returns <see cref="Itol"/>.</returns>
    /// <example>
    /// <code>
    /// Console.WriteLine("Fragment Tolerance: {0}", param.GetITOL());
    /// </code>
    /// </example>
    public double GetITOL()
    {
      return Itol;
    }
    /// <summary>
    /// Gets the fragment tolerance string representation.
    /// </summary>
    /// <returns> Returns <see cref="ItolU"/> .</returns>
    /// <example>
    /// <code>
    /// Console.WriteLine("Fragment Tolerance: {0}", param.GetITOLU());
    /// </code>
    /// </example>
    public string GetITOLU() 
    {
      return ItolU.ToDisplayString();
    }
    /// <summary>
    /// Gets the mods.
    /// </summary>
    /// <returns>Returns a comma delimited string containing the fixed site 
    /// modifications.</returns>
    /// <example>
    /// <code>
    /// Console.WriteLine("Fixed Modifications: {0}", param.GetMODS());
    /// </code>
    /// </example>
    public string GetMODS()
    {
      return getModsCSVStr(false);
    }
    /// <summary>
    /// Gets the PFA.
    /// </summary>
    /// <returns>Returns <see cref="PFA"/>.</returns>
    /// <example>
    /// <code>
    /// Console.WriteLine("PFA: {0}", param.GetPFA());
    /// </code>
    /// </example>
    public int GetPFA()
    {
      return PFA;
    }
    /// <summary>
    /// Gets the peptide tolerance.
    /// </summary>
    /// <returns>Returns <see cref="Tol"/>.</returns>
    /// <example>
    /// <code>
    /// Console.WriteLine("Peptide Tolerance: {0}", param.GetTOL());
    /// </code>
    /// </example>
    public double GetTOL()
    {
      return Tol;
    }
    /// <summary>
    /// Gets the peptide tolerance string representation.
    /// </summary>
    /// <returns> Returns <see cref="TolU"/> .</returns>
    /// <example>
    /// <code>
    /// Console.WriteLine("Peptide Tolerance: {0}", param.GetTOLU());
    /// </code>
    /// </example>
    public string GetTOLU()
    {
      return TolU.ToDisplayString();
    }
    /// <summary>
    /// Gets the clr suggest sequence.
    /// </summary>
    /// <returns> Returns <see cref="ClrSuggestSeq"/> .</returns>
    /// <example>
    /// <code>
    /// int clrSuggestSeq = param.GetCLRSUGGESTSEQ();
    /// </code>
    /// </example>
    public int GetCLRSUGGESTSEQ()
    {
      return ClrSuggestSeq;
    }

    /// <summary>
    /// Clears the Modificaitons
    /// </summary>
    /// <example>
    /// // Remove all variable and fixed modifications.
    /// param.ClearModifications();
    /// </example>
    public void ClearModifications()
    {
      // Clearing empties the list in place and raises no PropertyChanged.
      if (Modifications != null)
      {
        Modifications.Clear();
      }
    }

    /// <summary>
    /// Adds a fixed modification.
    /// </summary>
    /// <param name="modification">The modification name.</param>
    /// <param name="suppressRaisePropertyChanged">if true, no property change is raised.</param>
    /// <returns>Always false.</returns>
    public bool AddFixedModification(string modification, bool suppressRaisePropertyChanged = false)
    {
      return AddModification(modification, true, suppressRaisePropertyChanged);
    }

    /// <summary>
    /// Adds a variable modification.
    /// </summary>
    /// <param name="modification">The modification name.</param>
    /// <param name="suppressRaisePropertyChanged">if true, no property change is raised.</param>
    /// <returns>Always false.</returns>
    public bool AddVariableModification(string modification, bool suppressRaisePropertyChanged = false)
    {
      return AddModification(modification, false, suppressRaisePropertyChanged);
    }

    /// <summary>
    /// Gets a <see cref="Tolerance"/> representation the precursor tolerance parameters.
    /// </summary>
    /// <returns>A <see cref="Tolerance"/>.</returns>
    public Tolerance GetPeptideTolerance()
    {
      return new Tolerance { Value = GetTOL(), Unit = GetTOLU() };
    }

    /// <summary>
    /// Gets a <see cref="Tolerance"/> representation the fragment ion tolerance parameters.
    /// </summary>
    /// <returns>A <see cref="Tolerance"/>.</returns>
    public Tolerance GetFragmentTolerance()
    {
      return new Tolerance { Value = GetITOL(), Unit = GetITOLU() };
    }

    internal bool AddModification(string modification, bool fixedMod, bool suppressRaisePropertyChanged)
    {
      if (modifications_ == null)
      {
        modifications_ = new ms_denovo_modifications();
      }
      // A name already present as either fixed or variable is ignored, so one name never appears
      // in both lists.
      if (!modifications_.ContainsFixedModification(modification) && !modifications_.ContainsVarModification(modification))
      {
        modifications_.AddModification(fixedMod, modification);
        if (!suppressRaisePropertyChanged) RaisePropertyChanged("Modifications");
      }
      // The result does not say whether anything was added.
      return false;
    }

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    private void RaisePropertyChanged(string property)
    {
      if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(property)); }
    }
  }
}
