using System.Collections.Generic;
using System.Linq;
using quasanix.purifier_api.Sequence;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.Rover;
using quasanix.purifier_api.internalclasses;

namespace quasanix.purifier_api.Fragment
{
  /// <summary>
  /// Stores the fragmentations for a peptide. These can very according to the user's choice of instrument or fragmentation method.
  /// </summary>
  public class Fragmentation
  {
    /// <summary>
    /// Both bounds start at 0 and stay there until a caller sets them.
    /// </summary>
    private double nTermEnd_ = 0;
    private double cTermStart_ = 0;

    private PurifierSequence sequence_;
    private List<FragmentMark> massMarks_;
    private List<FragmentIon> fragments_;

    /// <summary>
    /// Gets the Mass Marks list.
    /// </summary>
    public List<FragmentMark> MassMarks
    {
      get
      {
        // The list is created lazily, so MassMarks never returns null.
        if (massMarks_ == null)
        {
          massMarks_ = new List<FragmentMark>();
        }
        return massMarks_;
      }
    }

    /// <summary>
    /// Gets or Sets the sequence.
    /// </summary>
    public PurifierSequence Sequence
    {
      get { return sequence_; }
      set { sequence_ = value; }
    }

    /// <summary>
    /// Readonly member that returns all of the C-term fragments of the peptide fragmentation.
    /// </summary>
    public IEnumerable<FragmentIon> CFragments
    {
      get
      {
        // Mass-marker series are excluded here, so they never appear in either terminus list even
        // though they remain in GetAllFragments.
        return fragments_.Where(f => f.Series.InGroup(PurifierIonSeries.GROUPS_e.GROUP_C_TERM)).Where(f => !f.Series.ShowAsMassMarker);
      }
    }

    /// <summary>
    /// Readonly member that returns all of the N-term fragments of the peptide fragmentation.
    /// </summary>
    public IEnumerable<FragmentIon> NFragments
    {
      get
      {
        return fragments_.Where(f => f.Series.InGroup(PurifierIonSeries.GROUPS_e.GROUP_N_TERM)).Where(f => !f.Series.ShowAsMassMarker);
      }
    }

    /// <summary>
    /// Gets or Sets the max residue mass relating in the N-Terminial fragmentations (inclusive).
    /// </summary>
    public double NTermEnd
    {
      // Inclusive upper residue-mass bound for the N-terminal fragments.
      get { return nTermEnd_; }
      set { nTermEnd_ = value; }
    }

    /// <summary>
    /// Gets or sets the min residue mass relating to the C-Terminial fragmentations. ie the lower the residue mass the higher up the sequence
    /// it is, so the lower this value is the closer it gets to the end of the sequence (the N-Term), thus the higher the residue mass this
    /// value can be.
    /// </summary>
    public double CTermStart
    {
      // Lower residue-mass bound for the C-terminal fragments; it moves towards the N-terminus as
      // it decreases.
      get { return cTermStart_; }
      set { cTermStart_ = value; }
    }

    /// <summary>
    /// Instantiates an new instance of the Fragmenatation class.
    /// </summary>
    public Fragmentation()
    {
      NTermEnd = CTermStart = 0;
      fragments_ = new List<FragmentIon>();
    }

    internal List<FragmentIon> GetAllFragments()
    {
      // Returns the live list, so callers can change the fragments this object holds.
      return fragments_;
    }

    /// <summary>
    /// Adds a fragment ion to this peptide fragmentation.
    /// </summary>
    /// <param name="fragIon">The fragment ion to add.</param>
    public void AddFragment(FragmentIon fragIon)
    {
      fragments_.Add(fragIon);
    }
  }
}
