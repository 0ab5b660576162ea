using quasanix.purifier_api.Rover;
using quasanix.purifier_api.Peptide;

namespace quasanix.purifier_api.Fragment
{
  /// <summary>
  /// Used to interface between the programme and the shared library as well as other export functions.
  /// For each peptide, there is 1 FragmentationGlue per charge.
  /// </summary>
  public class FragmentationGlue
  {
    private int nTermColour_;
    private int cTermColour_;
    private int nTermCharge_;
    private int cTermCharge_;
    private Fragmentation fragmentation_;
    private double precursorMr_;
    private Tolerance tolerance_;

    /// <summary>
    /// Gets or sets the colour to use for the N-Term fragmention peaks.
    /// Only relevant when exporting SVGX.
    /// Format is RGBA
    /// </summary>
    public int NTermColour
    {
      get { return nTermColour_; }
      set { nTermColour_ = value; }
    }

    /// <summary>
    /// Gets or Sets the colour to use for the C-Term fragmention peaks.
    /// Only relevant when exporting SVGX.
    /// Format is RGBA
    /// </summary>
    public int CTermColour
    {
      get { return cTermColour_; }
      set { cTermColour_ = value; }
    }

    /// <summary>
    /// Gets or Sets the N-Term charge to use when doing fragmentation.
    /// 0 = mono, 1 = +1 etc
    /// </summary>
    public int NTermCharge
    {
      get { return nTermCharge_; }
      set { nTermCharge_ = value; }
    }

    /// <summary>
    /// /// Gets or Sets the C-Term charge to use when doing fragmentation.
    /// 0 = mono, 1 = +1 etc
    /// </summary>
    public int CTermCharge
    {
      get { return cTermCharge_; }
      set { cTermCharge_ = value; }
    }

    /// <summary>
    /// Gets or sets the Fragmentation for this peptide. 
    /// </summary>
    public Fragmentation Fragmentation
    {
      get { return fragmentation_; }
      set { fragmentation_ = value; }
    }

    /// <summary>
    /// Gets or sets the precursor mr to use when drawing in the precursor molecule mass.
    /// </summary>
    public double PrecursorMr
    {
      get { return precursorMr_; }
      set { precursorMr_ = value; }
    }

    /// <summary>
    /// Gets or sets the fragment tolerance.
    /// </summary>
    public Tolerance FragmentTolerance
    {
      get { return tolerance_; }
      set { tolerance_ = value; }
    }

    /// <summary>
    /// Instantiates a new instance of the FragmentationGlue class. It initialises most values to defaults. you must set nTerm and cTerm
    /// charge for would normally be the precursor charge as well as the precursor mr.
    /// </summary>
    public FragmentationGlue()
    {
      // Both charges default to +1; callers normally set them to the precursor charge.
      NTermCharge = 1;
      CTermCharge = 1;

      // Colour defaults: black for N-term, 0xC80000 for C-term.
      NTermColour = 0x000000;
      CTermColour = 0xC80000;

      // PrecursorMr starts at 0 and must be set by the caller before drawing the precursor.
      PrecursorMr = 0;
    }
  }
}
