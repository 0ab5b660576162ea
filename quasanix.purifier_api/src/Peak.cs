using mdroapi;
using System;
using System.Runtime.InteropServices;
using quasanix.purifier_api.resources;
using System.ComponentModel;
using System.Linq;
using quasanix.purifier_api.errors;
using quasanix.purifier_api;
using quasanix.msparser;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Results;

namespace quasanix.purifier_api
{
  /// <summary>
  /// Manages parameters for a single spectrum peak.
  /// </summary>
  public class Peak : INotifyPropertyChanged, IEquatable<Peak>
  {
    //Variable to flag whether certain properties are available for editing. Assume all are initially editable.
    private bool hasMoverZ_ = true;
    private bool hasCharge_ = true;
    private bool hasMr_ = true;
    private bool hasArea_ = true;
    private bool hasWidth_ = true;
    private bool hasRho_ = true;
    private bool hasSN_ = true;
    private bool hasRank_ = true;

    /// <summary>
    /// Variable to hold all the private data required for this peak.
    /// </summary>
    private IPeak peak_;
    private bool ignore_;

    #region Public properties

    public IPeak MDROPeak
    {
      get
      {
        return peak_;
      }
    }

    /// <summary>
    /// The m/z ratio of the peak
    /// </summary>
    public double? m_over_z
    {
      get
      {
        if (hasMoverZ_)
        {
          try
          {
            return peak_.MZRatio;
          }
          catch (COMException)
          {
            // Mr is derived from m/z, so losing m/z also makes mass unavailable.
            hasMoverZ_ = false;
            hasMr_ = false;
            return null;
          }
        }
        else
        {
          return null;
        }
      }
      set
      {
        // Setters do nothing on non-editable peaks, and null values are ignored.
        if (IsEditable)
        {
          if (value.HasValue)
          {
            // Writing is skipped when the value is unchanged, which avoids a redundant
            // PropertyChanged event.
            if (!hasMoverZ_ || peak_.MZRatio != value.Value)
            {
              try
              {
                peak_.MZRatio = value.Value;
                hasMoverZ_ = true;
                RaisePropertyChanged("m_over_z");
                //Update the mr property if required
                if (!hasMr_ && hasMoverZ_ && hasCharge_)
                {
                  hasMr_ = true;
                }
                if (hasMr_)
                {
                  RaisePropertyChanged("mr");
                }
              }
              catch (Exception e)
              {
                PurifierApiExtensionMethods.MsParserExtensionMethods.LogException(ms_loggingmonitor.getDefaultMonitor(), e, ms_loggingmonitor.Source_e.purifier_api, PurifierApiEnvironment.IsLogExceptionStackTrace, "E:\\build_2.7.1\\workdir\\purifier-proj\\purifier\\src\\PurifierApi\\PeakLists.cs", 1564);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// The charge of the peak
    /// </summary>
    public int? charge
    {
      get
      {
        if (hasCharge_)
        {
          try
          {
            return peak_.Charge;
          }
          catch (COMException)
          {
            // Without a charge, Mr cannot be computed, so it is marked unavailable too.
            hasCharge_ = false;
            hasMr_ = false;
            return null;
          }
        }
        else
        {
          return null;
        }
      }
      set
      {
        if (IsEditable)
        {
          if (value.HasValue)
          {
            if (!hasCharge_ || peak_.Charge != value.Value)
            {
              // The value is narrowed to short, so charges outside the short range wrap.
              peak_.Charge = (short)value.Value;
              hasCharge_ = true;
              //Update the mr property if required
              if (!hasMr_ && hasMoverZ_ && hasCharge_)
              {
                hasMr_ = true;
              }
              RaisePropertyChanged("charge");
              if (hasMr_)
              {
                RaisePropertyChanged("mr");
              }
            }
          }
          else
          {
            // Setting null clears the charge to 0 and also marks the mass unavailable.
            peak_.Charge = 0;
            hasCharge_ = false;
            hasMr_ = false;
            RaisePropertyChanged("charge");
            RaisePropertyChanged("mr");
          }
        }
      }
    }

    /// <summary>
    /// The mass of the peak
    /// </summary>
    public double? mr
    {
      get
      {
        if (hasMr_)
        {
          try
          {
            return peak_.Mr;
          }
          catch (COMException)
          {
            hasMr_ = false;
            return null;
          }
        }
        else
        {
          return null;
        }
      }
      // This setter deliberately ignores assignments; mass follows from m/z and charge.
      set
      {
        //Read-only value, provided for databinding support only
      }
    }

    /// <summary>
    /// The area of the peak
    /// </summary>
    public double? area
    {
      get
      {
        if (hasArea_)
        {
          try
          {
            return peak_.Area;
          }
          catch (COMException)
          {
            hasArea_ = false;
            return null;
          }
        }
        else
        {
          return null;
        }
      }
      set
      {
        if (IsEditable)
        {
          if (value.HasValue)
          {
            if (!hasArea_ || peak_.Area != value.Value)
            {
              peak_.Area = value.Value;
              hasArea_ = true;
              RaisePropertyChanged("area");
            }
          }
        }
      }
    }

    /// <summary>
    /// The width of the peak
    /// </summary>
    public double? width
    {
      get
      {
        if (hasWidth_)
        {
          try
          {
            return peak_.Width;
          }
          catch (COMException)
          {
            hasWidth_ = false;
            return null;
          }
        }
        else
        {
          return null;
        }
      }
      set
      {
        if (IsEditable)
        {
          if (value.HasValue)
          {
            if (!hasWidth_ || peak_.Width != value.Value)
            {
              peak_.Width = value.Value;
              hasWidth_ = true;
              RaisePropertyChanged("width");
            }
          }
        }
      }
    }

    /// <summary>
    /// The rho coefficient of the peak
    /// </summary>
    public double? rho
    {
      get
      {
        if (hasRho_)
        {
          try
          {
            return peak_.Rho;
          }
          catch (COMException)
          {
            hasRho_ = false;
            return null;
          }
        }
        else
        {
          return null;
        }
      }
      set
      {
        if (IsEditable)
        {
          if (value.HasValue)
          {
            if (!hasRho_ || peak_.Rho != value.Value)
            {
              peak_.Rho = value.Value;
              hasRho_ = true;
              RaisePropertyChanged("rho");
            }
          }
        }
      }
    }

    /// <summary>
    /// The signal to noise ratio for the peak
    /// </summary>
    public double? s_over_n
    {
      get
      {
        if (hasSN_)
        {
          try
          {
            return peak_.SNRatio;
          }
          catch (COMException)
          {
            hasSN_ = false;
            return null;
          }
        }
        else
        {
          return null;
        }
      }
      set
      {
        if (IsEditable)
        {
          if (value.HasValue)
          {
            if (!hasSN_ || peak_.SNRatio != value.Value)
            {
              peak_.SNRatio = value.Value;
              hasSN_ = true;
              RaisePropertyChanged("s_over_n");
            }
          }
        }
      }
    }

    /// <summary>
    /// The rank of the peak.
    /// </summary>
    public int? rank
    {
      get
      {
        if (hasRank_)
        {
          try
          {
            return peak_.Rank;
          }
          catch (COMException)
          {
            hasRank_ = false;
            return null;
          }
        }
        else
        {
          return null;
        }
      }
      set
      {
        if (IsEditable)
        {
          if (value.HasValue)
          {
            if (!hasRank_ || peak_.Rank != value.Value)
            {
              peak_.Rank = value.Value;
              hasRank_ = true;
              RaisePropertyChanged("rank");
            }
          }
        }
      }
    }

    /// <summary>
    /// A string representation of the selector property
    /// </summary>
    public String selector
    {
      get
      {
        return getSelectorString();
      }
      set
      {
        //Read-only value, provided for databinding support only
      }
    }

    /// <summary>
    /// Whether the peak is ignored.
    /// </summary>
    public bool ignore
    {
      get
      {
        return peak_.Ignore;
      }
      set
      {
        // Unlike the other setters, this one does not check IsEditable.
        if (peak_.Ignore != value)
        {
          ignore_ = value;
          peak_.Ignore = value;
          RaisePropertyChanged("ignore");
        }
      }
    }

    /// <summary>
    /// Returns whether this peak can be edited.
    /// </summary>
    public bool IsEditable
    {
      get
      {
        // Only peaks without a known selector can be edited; peaks picked by a selector are
        // read-only.
        return (peak_.Selector == mdroPeakSelector_e.mdroPeakSelectorUnknown);
      }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor for independent PurifierApi class
    /// </summary>
    /// <param name="peak">IPeak object holding the peak data to be used.</param>
    public Peak(IPeak peak)
    {
      peak_ = peak;
      initialise();
    }

    /// <summary>
    /// Copy constructor
    /// </summary>
    /// <param name="source">The Peak object to copy from.</param>
    public Peak(Peak source)
    {
      // The copy owns a new COM peak, so edits to it do not touch the source.
      peak_ = new mdroapi.Peak();
      hasArea_ = source.hasArea_;
      hasCharge_ = source.hasCharge_;
      hasMoverZ_ = source.hasMoverZ_;
      hasMr_ = source.hasMr_;
      hasRank_ = source.hasRank_;
      hasRho_ = source.hasRho_;
      hasSN_ = source.hasSN_;
      hasWidth_ = source.hasWidth_;
      if (hasArea_)
        peak_.Area = source.area.Value;
      if (hasCharge_)
        peak_.Charge = (short)source.charge.Value;
      if (hasMoverZ_)
        peak_.MZRatio = source.m_over_z.Value;
      if (hasRank_)
        peak_.Rank = source.rank.Value;
      if (hasRho_)
        peak_.Rho = source.rho.Value;
      if (hasSN_)
        peak_.SNRatio = source.s_over_n.Value;
      if (hasWidth_)
        peak_.Width = source.width.Value;
      ignore_ = source.ignore;
      // The source peak is marked ignored as a side effect of copying it.
      source.ignore = true;
    }

    #endregion

    /// <summary>
    /// Constructor for use with MDRO interface objects
    /// </summary>
    /// <param name="peak">The IPeak object to wrap in and represent as a Peak.</param>
    /// <param name="previousPeak">The peak that preceded this peak in the list of peaks. Used to assist performance.</param>
    public Peak(IPeak peak, Peak previousPeak)
    {
      peak_ = peak;
      // Availability flags are reused from the previous peak when both share a selector and are
      // not editable, which skips probing COM for every property; previousPeak must not be null.
      if (PurifierApiExtensionMethods.ExtensionMethods.EqualsIgnoreCase(previousPeak.selector, selector) && !IsEditable)
      {
        hasArea_ = previousPeak.hasArea_;
        hasCharge_ = previousPeak.hasCharge_;
        hasMoverZ_ = previousPeak.hasMoverZ_;
        hasMr_ = previousPeak.hasMr_;
        hasRank_ = previousPeak.hasRank_;
        hasRho_ = previousPeak.hasRho_;
        hasSN_ = previousPeak.hasSN_;
        hasWidth_ = previousPeak.hasWidth_;
      }
      else
      {
        //This peak can be edited, so check all features directly
        initialise();
      }
    }

    /// <summary>
    /// Initialises all the properties in the object to test for whether each one is available on the underlying peak.
    /// </summary>
    private void initialise()
    {
      // Each read is made only for its side effect of clearing the availability flag when COM
      // fails.
      double? test = area;
      test = charge;
      test = m_over_z;
      // Without m/z, mass cannot be derived.
      if (!test.HasValue)
      {
        hasMr_ = false;
      }
      int? test2 = rank;
      test = rho;
      test = s_over_n;
      test = width;
      ignore_ = peak_.Ignore;
    }

    /// <summary>
    /// Returns a string representation of the selector enumeration for localisation.
    /// </summary>
    private string getSelectorString()
    {
      switch (peak_.Selector)
      {
        case mdroPeakSelector_e.mdroPeakSelectorMDRO:
          return PurifierRes.IDS_PEAK_SELECTOR_MDRO;
        case mdroPeakSelector_e.mdroPeakSelectorMDROSingle:
          return PurifierRes.IDS_PEAK_SELECTOR_SINGLE;
        case mdroPeakSelector_e.mdroPeakSelectorSource:
          return PurifierRes.IDS_PEAK_SELECTOR_SOURCE;
        case mdroPeakSelector_e.mdroPeakSelectorVendor:
          return PurifierRes.IDS_PEAK_SELECTOR_VENDOR;
        // Unrecognised selectors, including Unknown, are shown as user peaks.
        default:
          return PurifierRes.IDS_PEAK_SELECTOR_USER;
      }
    }

    #region IEquatable<Peak> Members

    public bool Equals(Peak other)
    {
      // Equality is decided by the wrapped COM peak, so distinct wrappers of the same peak compare
      // as equal.
      return other != null && other.MDROPeak != null && other.MDROPeak.Equals(MDROPeak);
    }

    public override bool Equals(object obj)
    {
      if (obj != null && obj is Peak)
      {
        return this.Equals(obj as Peak);
      }
      else
      {
        return base.Equals(obj);
      }
    }

    public override int GetHashCode()
    {
      // This is consistent with Equals, but it throws when the wrapped peak is null.
      return this.MDROPeak.GetHashCode();
    }
    #endregion

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    private void RaisePropertyChanged(string p)
    {
      if (this.PropertyChanged != null)
        this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(p));
    }
  }
}
