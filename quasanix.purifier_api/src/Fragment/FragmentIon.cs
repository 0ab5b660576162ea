using quasanix.purifier_api.Sequence;

namespace quasanix.purifier_api.Fragment
{
  /// <summary>
  /// Represents a Fragmeantion for rendering.
  /// </summary>
  public class FragmentIon 
  {
    private int column_;
    private string description_;
    private double mz_;
    private int peakID_;
    private double realMz_;
    private PurifierIonSeries series_;

    /// <summary>
    /// Gets or Sets the fragment series.
    /// </summary>
    public PurifierIonSeries Series
    {
      get 
      {
        return series_; 
      }
      set 
      {
        // Assignment is skipped when the same instance is already set.
        if (!ReferenceEquals(series_, value))
        {
          series_ = value;
        }
      }
    }

    /// <summary>
    /// Gets or Sets the column for this fragment series.
    /// </summary>
    public int Column
    {
      get { return column_; }
      set { column_ = value; }
    }

    /// <summary>
    /// Gets or Sets the ion description.
    /// </summary>
    public string Description
    {
      get { return description_; }
      set { description_ = value; }
    }

    /// <summary>
    /// Gets or Sets the ion tool tip used on mouse over.
    /// </summary>
    public string ToolTip { get; set; }

    /// <summary>
    /// Gets or Sets the m/z value.
    /// </summary>
    public double MoverZ
    {
      get { return mz_; }
      set { mz_ = value; }
    }

    /// <summary>
    /// Gets or Sets the ion peak id.
    /// </summary>
    public int PeakID
    {
      get { return peakID_; }
      set { peakID_ = value; }
    }

    /// <summary>
    /// Returns the ion type.
    /// </summary>
    public int IonType
    {
      // Throws if Series has not been assigned.
      get { return (int)Series.MascotIonSeries; }
    }

    /// <summary>
    /// Gets or Sets the real m/z value.
    /// </summary>
    public double RealMoverZ
    {
      get { return realMz_; }
      set { realMz_ = value; }
    }

    /// <summary>
    /// Instantiates a new instance of the FragmentIon class.
    /// </summary>
    public FragmentIon()
    {
      // Description starts empty rather than null, while ToolTip stays null until set.
      Description = string.Empty;
    }
  }
}
