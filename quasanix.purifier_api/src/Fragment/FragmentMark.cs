using System;
using System.Linq;
using System.Text;
using quasanix.purifier_api.Rover;
using quasanix.msparser;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Fragment;
using quasanix.purifier_api.errors;

namespace quasanix.purifier_api.Fragment
{
  /// <summary>
  /// Stores a fragment mass (ms_fragment.cs) and renders it.
  /// </summary>
  public class FragmentMark : MassMark
  {
    private int ionStart_;
    private int ionEnd_;

    /// <summary>
    /// Labels and tooltips are stored after placeholder expansion, so the getter returns the
    /// expanded text, not the template.
    /// </summary>
    public override string Label
    {
      get
      {
        return base.Label;
      }
      set
      {
        base.Label = ConvertText(value);
      }
    }

    public override string Tooltip
    {
      get
      {
        return base.Tooltip;
      }
      set
      {
        base.Tooltip = ConvertText(value);
      }
    }

    /// <summary>
    /// Gets or Sets the ion series column if this fragment is a regular fragment.
    /// </summary>
    public int IonColumn { get; set; }

    /// <summary>
    /// Gets or Sets the ion series if this fragment is a regular fragment.
    /// </summary>
    public PurifierIonSeries IonSeries { get; set; }

    /// <summary>
    /// Gets or Sets the ion label.
    /// </summary>
    public string IonLabel { get; set; }

    /// <summary>
    /// Instantiates a new instance of the FragmentMark class. It sets up the marks based on the purely on the msparser ms_fragment class.
    /// </summary>
    /// <param name="fragment">The fragment to take the mass, charge and label from.</param>
    public FragmentMark(ms_fragment fragment)
    {
      MoverZ = fragment.getMass();
      Charge = fragment.getCharge();
      // -1 marks "not set": internal fragments keep IonColumn at -1 and use start/end instead;
      // other kinds leave start/end at -1.
      ionStart_ = -1;
      ionEnd_ = -1;
      IonColumn = -1;

      if (fragment.isRegular())
      {
        IonColumn = fragment.getColumn();
      }
      else if (fragment.isInternal())
      {
        ionStart_ = fragment.getStart();
        ionEnd_ = fragment.getEnd();
      }
      else if (fragment.isImmonium())
      {
        IonColumn = fragment.getColumn();
      }

      IonLabel = fragment.getLabel();
      // Only the first "++" and the first "--" are removed; e.g. "y(5)++" becomes "y(5)".
      int plusplus = IonLabel.IndexOf("++");
      if (plusplus >= 0)
      {
        IonLabel = IonLabel.Substring(0, plusplus) + IonLabel.Substring(plusplus + 2);
      }
      int negNeg = IonLabel.IndexOf("--");
      if (negNeg >= 0)
      {
        IonLabel = IonLabel.Substring(0, negNeg) + IonLabel.Substring(negNeg + 2);
      }
    }

    /// <summary>
    /// Replaces the % placeholders in the text with the values of this fragment.
    /// </summary>
    /// <param name="src">The text to convert.</param>
    /// <returns>The converted text.</returns>
    public string ConvertText(string src)
    {
      // Null or whitespace input yields an empty string rather than null.
      if (src.IsNullOrWhiteSpace())
      {
        return string.Empty;
      }

      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < src.Length; i++)
      {
        char ch = src[i];
        if (ch == '%')
        {
          // A lone trailing % is dropped.
          if (i + 1 >= src.Length)
          {
            continue;
          }
          i++;
          switch (src[i])
          {
            case 'n':
              // %n prints the column, else a range such as "3-7" for internal fragments, else
              // nothing.
              if (IonColumn != -1)
              {
                sb.Append(IonColumn);
              }
              else
              {
                if (ionStart_ == -1)
                {
                  continue;
                }
                sb.AppendFormat("{0}-{1}", ionStart_, ionEnd_);
              }
              continue;
            case 'l':
              sb.Append(IonLabel);
              continue;
            case 'c':
              // %c gives "Mr" for charge 0, "2+" for +2 and "2-" for -2.
              if (Charge == 0)
              {
                sb.Append("Mr");
              }
              else if (Charge < 0)
              {
                sb.AppendFormat("{0}-", -Charge);
              }
              else
              {
                sb.AppendFormat("{0}+", Charge);
              }
              continue;
            case 'm':
              {
                // Builds "{0:F3}" when NumDecimals is 3, so 512.27 prints as "512.270".
                string format = string.Format("{0}{1}{2}", "{0:F", NumDecimals, "}");
                sb.AppendFormat(format, MoverZ);
              }
              continue;
            default:
              // Any other char after % is copied literally, so "%%" yields "%".
              sb.Append(src[i]);
              continue;
          }
        }

        sb.Append(ch);
      }

      return sb.ToString();
    }
  }
}
