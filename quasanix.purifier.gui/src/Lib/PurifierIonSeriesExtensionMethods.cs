/*
 * Builds a WPF TextBlock column header for an ion series: the series name from getSeriesName,
 * followed by a suffix. The suffix is a superscript "++" or "--" for a doubly charged series when
 * the caller asks for one, or a prime mark for FRAG_SIDE and FRAG_UINT32 series.
 */
using quasanix.msparser;
using System.Windows;
using System.Windows.Documents;
using quasanix.purifier_api.Fragment;

using static quasanix.msparser.ms_fragmentationrules;
using mdroIonPolarity_e = mdroapi.mdroIonPolarity_e;
using TextBlock = System.Windows.Controls.TextBlock;
using Size = System.Windows.Size;

namespace quasanix.purifier.gui.Lib {
  /// <summary>
  /// Extension methods for PurifierIonSeries
  /// </summary>
  public static class PurifierIonSeriesExtensionMethods {
    public static TextBlock GetColumnTitle(this PurifierIonSeries series,
                                                      mdroIonPolarity_e polarity,
                                                      bool doublyCharged = false) {
      TextBlock title = new TextBlock();
      Run numbersRun = new Run(getSeriesName((int)series.MascotIonSeries));
      title.Inlines.Add(numbersRun);

      // The non-short-circuit & evaluates both flags. The charge suffix appears only when the
      // series is doubly charged and the caller passed true; otherwise the prime-mark branch runs.
      if (series.DoublyCharged & doublyCharged) {
        // Only positive polarity gives "++". Negative or any other polarity gives "--".
        if (polarity == mdroIonPolarity_e.mdroIonPolarityPos) {
          title.Inlines.Add(new Run("++") { BaselineAlignment = BaselineAlignment.Superscript });
        }
        else {
          title.Inlines.Add(new Run("--") { BaselineAlignment = BaselineAlignment.Superscript });
        }
      }
      else {
        if ((series.MascotIonSeries == FRAG_SERIES_TYPE.FRAG_SIDE) ||
              (series.MascotIonSeries == FRAG_SERIES_TYPE.FRAG_UINT32)) {
          title.Inlines.Add(new Run("'"));
        }
              title.Inlines.Add(new Run("") { BaselineAlignment = BaselineAlignment.Superscript });
      }

      return title;
    }
  }
}
