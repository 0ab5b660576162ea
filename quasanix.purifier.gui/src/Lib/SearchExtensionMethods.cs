/*
 * Keeps per-search UI state in dynamic fields on the Search: a lazily created lock object and a
 * flag recording whether a loading dialog is shown. Reads and writes of the flag take that lock.
 * It also builds an RTF table tooltip from the search header and a title that falls back to the
 * search status.
 */
using quasanix.purifier_api;
using System;
using System.Text;
using ViewResources = quasanix.purifier.gui.resources.Trees;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Lib {
  /// <summary>
  /// Extension methods for Search
  /// </summary>
  public static class SearchExtensionMethods {
    /// <summary>
    /// The lock object is created on first use and then reused for the same search. A null search
    /// gets a new, unshared object on each call.
    /// </summary>
    internal static object GetUILoadingLock(this Search search) {
      if (search != null) {
        if (!search.IsDynamicFieldPresent("quasanix.Search.LoadingLock")) {
          search.SetDynamicFieldValue("quasanix.Search.LoadingLock", new object());
        }
        return search.GetDynamicFieldValue<object>("quasanix.Search.LoadingLock");
      }
      return new object();
    }

    /// <summary>
    /// A null search, or a flag that was never set, reads as false.
    /// </summary>
    internal static bool IsLoadingDialogDisplayed(this Search search) {
      if (search != null) {
        lock (search.GetUILoadingLock()) {
          if (search.IsDynamicFieldPresent("quasanix.Search.DisplayingLoadDialog")) {
            return search.GetDynamicFieldValue<bool>("quasanix.Search.DisplayingLoadDialog");
          }
        }
      }
      return false;
    }

    internal static void SetLoadingDialogDisplayed(this Search search, bool displayed) {
      if (search != null) {
        lock (search.GetUILoadingLock()) {
          search.SetDynamicFieldValue("quasanix.Search.DisplayingLoadDialog", displayed);
        }
      }
    }

    /// <summary>
    /// Gets the tool tip text for the specified search result.
    /// </summary>
    /// <param name="search">The search result.</param>
    /// <returns></returns>
    public static string GetToolTipText(this Search search) {
      StringBuilder items = new StringBuilder();
      items.AppendLine(@"{\rtf1");
      // \fs18 sets the font size in half-points, which is 9 points.
      items.AppendLine(@"\fs18 ");

      items.Append(ViewResources.IDS_SEARCH_HEADER);
      items.AppendLine(@"\par ");

      items.Append(@"\trowd ");
      // Cell right edges are in twips: the parameter column ends at 2500 and the value column at
      // 8000.
      items.Append(@"\cellx2500 ");
      items.Append(@"\cellx8000 ");
      items.AppendLine(@"\intbl ");

      items.AppendFormat(@"\b {0}{1}\b0 ", "Parameter", @"\cell ");
      items.AppendFormat(@"\b {0}{1}\b0 ", "Value", @"\cell ");
      items.AppendLine(@"\row ");

      foreach (Tuple<string, string> item in search.GetSearchHeader(true)) {
        items.Append(@"\trowd ");

        // A row with a blank value widens its first cell to 7000 twips, leaving a narrow empty
        // second cell.
        if (item.Item2.IsNullOrWhiteSpace()) {
          items.Append(@"\cellx7000 ");
          items.Append(@"\cellx8000 ");
        } else {
          items.Append(@"\cellx2500 ");
          items.Append(@"\cellx8000 ");
        }
        items.AppendLine(@"\intbl ");

        // Both texts are escaped before they are inserted, so header text is not read as RTF
        // control words.
        items.AppendFormat("{0}{1}", item.Item1.GetRtfUnicodeEscapedString(), @"\cell ");
        items.AppendFormat("{0}{1}", item.Item2.GetRtfUnicodeEscapedString(), @"\cell ");
        items.AppendLine(@"\row ");
      }
      items.Append(@"\pard ");
      items.AppendLine(@"}");

      return items.ToString();
    }

    /// <summary>
    /// Gets title for a search result.
    /// </summary>
    /// <param name="result">The search result.</param>
    /// <returns></returns>
    public static string GetTitle(this Search result) {
      if (result.Title.IsNullOrWhiteSpace()) {
        // A blank title falls back to the status title of the search's task 1. The result is an
        // empty string when no status is found.
        PurifierSearchStatus status = result.ProjectManager.GetSearchStatus(result.GetTaskId(1));
        if (status != null) {
          return status.getTitle();
        }
        return string.Empty;
      } else {
        return result.Title;
      }
    }
  }
}
