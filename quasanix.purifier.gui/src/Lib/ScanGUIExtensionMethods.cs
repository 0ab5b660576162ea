/*
 * Builds the text shown for a scan in the UI and connects the scan to tree nodes and reprocessing.
 * GetScanDescription computes a label from scan class, experiment type, scan number and precursor,
 * then caches it on the scan as a dynamic field. GetWindowTitle reuses that cached label. The
 * tooltip methods assemble multi-line text from whichever scan labels are present, with -1 or null
 * meaning absent. ToSourceTreeScanNode picks a tree node type by scan class and MS level.
 * ProcessScan reprocesses one scan while a fresh progress pump temporarily replaces the project
 * manager's pump.
 */
using System.Text;
using quasanix.purifier_api;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;

using MDROUnits_e = mdroapi.mdroUnits_e;

namespace quasanix.purifier.gui.Lib {
  public static class ScanGUIExtensionMethods {
    /// <summary>
    /// Gets the scan description for UI display.
    /// </summary>
    /// <param name="scan">The scan</param>
    /// <returns></returns>
    public static string GetScanDescription(this Scan scan) {
      // Once stored, the cached description is returned as is, so later changes to labels or
      // precursor values are not reflected in it.
      if (scan.IsDynamicFieldPresent(DynamicFieldNames.SCANDESCRIPTION)) {
        return scan.GetDynamicFieldValue<string>(DynamicFieldNames.SCANDESCRIPTION);
      }

      // The second argument is true only for DIA experiments, and it is passed on to build the
      // scan class text.
      string result = MDROExtensionMethods.GetScanClassStr(scan.MdroScan.Type2,
                scan.Source.ExperimentType == (mdroapi.mdroExperimentType_e.mdroExperimentTypeDIA) ? true : false);
      // Only MS-type scans from LCMS experiments whose class text starts with "MS" are relabelled
      // as survey scans.
      if (scan.IsTypeMs && scan.Source.IsLcmsExperiment && result.Substring(0, 2) == "MS") {
        // LCMS scans are considered survey scans in UI.
        result = resources.Purifier.TXT_SURVEY;
      }

      // The label scan number takes precedence, and the MDRO scan id is used only when the label
      // is -1. For example, label 42 gives "MS/MS 42", and if both are -1 no number is added.
      int labelScanNum = scan.LabelScanNumber;
      if (labelScanNum != -1) {
        result = string.Format("{0} {1}", result, labelScanNum);
      } else {
        int mdroScanId = scan.MdroScanId;
        if (mdroScanId != -1) {
          result = string.Format("{0} {1}", result, mdroScanId);
        }
      }

      if (scan.IsTypeMsms || scan.IsTypeMSX) {
        double precMz = scan.PrecursorMzRatio;
        if (precMz != 0.0) {
          // The format string is built at run time. With NumDeciScan 4 it becomes "{0}, m/z
          // {1:F4}", so 512.27 is shown as "m/z 512.2700" using the current culture's decimal
          // separator.
          result = string.Format("{0}, m/z {1:F" + scan.Source.Project.ProjectManager.DistillerData.GeneralPrefs.NumDeciScan + "}",
                      result,
                      precMz);
        }

        int precCharge = scan.PrecursorCharge;
        if (precCharge != 0) {
          // The sectioned format writes the sign after the number: charge 2 gives "2+" and charge
          // -3 gives "3-". Zero never gets here.
          result = string.Format("{0}, {1:#+;#-;#}",
                      result,
                      precCharge);
        }
      }
      // Storing the result makes every later call return this exact text.
      scan.SetDynamicFieldValue(DynamicFieldNames.SCANDESCRIPTION, result);
      return result;
    }

    /// <summary>
    /// Gets the scan's tooltip text representation.
    /// </summary>
    /// <param name="scan">The scan.</param>
    /// <returns></returns>
    internal static string GetTreeToolTipText(this Scan scan) {
      StringBuilder levelField = new StringBuilder();

      // Polarity text is chosen as negative, positive, or unknown for any other value.
      mdroapi.mdroIonPolarity_e polarity = scan.TypeIonPolarity;
      levelField.AppendFormat(resources.Purifier.IDS_TT_SCAN_POLARITY,
                                                      polarity == (mdroapi.mdroIonPolarity_e.mdroIonPolarityNeg)
                                                          ? 
                                                              resources.Purifier.IDS_POLARITY_NEG
                                                          : 
                                                              polarity == (mdroapi.mdroIonPolarity_e.mdroIonPolarityPos) 
                                                                  ? resources.Purifier.IDS_POLARITY_POS : resources.Purifier.IDS_POLARITY_UNKNOWN);

      // The MS level line is added only above 2. Each later field starts with "\n", so the
      // polarity text stays on the first line with no leading blank line.
      int level = scan.TypeMsLevel;
      if (level > 2) {
        levelField.AppendFormat("\n{0}", string.Format(resources.Purifier.IDS_TT_SCAN_MSLEVEL, level));
      }

      int cycle = scan.LabelCycle;
      if (cycle != -1) {
        levelField.AppendFormat("\n{0}", string.Format(resources.Purifier.IDS_TT_SCAN_CYCLE, cycle));
      }

      int function = scan.LabelFunction;
      if (function != -1) {
        levelField.AppendFormat("\n{0}", string.Format(resources.Purifier.IDS_TT_SCAN_FUNCTION, function));
      }

      int experiment = scan.LabelExperiment;
      if (experiment != -1) {
        levelField.AppendFormat("\n{0}",
            string.Format(resources.Purifier.IDS_TT_SCAN_EXPERIMENT, experiment));
      }

      int period = scan.LabelPeriod;
      if (period != -1) {
        levelField.AppendFormat("\n{0}", string.Format(resources.Purifier.IDS_TT_SCAN_PERIOD, period));
      }

      int index = scan.LabelIndex;
      if (index != -1) {
        levelField.AppendFormat("\n{0}", string.Format(resources.Purifier.IDS_TT_SCAN_INDEX, index));
      }

      int segment = scan.LabelSegment;
      if (segment != -1) {
        levelField.AppendFormat("\n{0}", string.Format(resources.Purifier.IDS_TT_SCAN_SEGMENT, segment));
      }

      int eventLabel = scan.LabelEvent;
      if (eventLabel != -1) {
        levelField.AppendFormat("\n{0}", string.Format(resources.Purifier.IDS_TT_SCAN_EVENT, eventLabel));
      }

      string wellLabel = scan.LabelWell;
      if (!string.IsNullOrEmpty(wellLabel)) {
        levelField.AppendFormat("\n{0}", string.Format(resources.Purifier.IDS_TT_SCAN_WELL, wellLabel));
      }

      // Dissociation is shown only for MS level 2 and above, and only when its name is not blank.
      if (level > 1) {
        string dissociation = scan.DissociationName;
        if (!dissociation.IsNullOrWhiteSpace()) {
          levelField.AppendFormat("\n{0}", string.Format(resources.Purifier.IDS_TT_SCAN_TYPE, dissociation));
        }
      }

      // Frame and precursor use null rather than -1 for absent values.
      int? frame = scan.LabelFrame;
      if (frame.HasValue) {
        levelField.AppendFormat("\n{0}", string.Format(resources.Purifier.IDS_TT_SCAN_FRAME, frame.Value));
      }

      int? precursor = scan.LabelPrecursor;
      if (precursor.HasValue) {
        levelField.AppendFormat("\n{0}", string.Format(resources.Purifier.IDS_TT_SCAN_PRECURSOR, precursor.Value));
      }

      return levelField.ToString();
    }

    internal static string GetScanViewToolTip(this Scan scan) {
      StringBuilder sBuilder = new StringBuilder();

      // The first line depends on the spot type. Spot types not listed here add no id line, and
      // the tooltip then starts with the retention time.
      switch (scan.SpotType()) {
        case (Scan.SpotTypes_e.None): {
            sBuilder.AppendFormat(resources.ScanView.IDS_TT_SCANID, scan.MdroScan.Id);
            break;
          }
        case (Scan.SpotTypes_e.Msms): {
            // Msms spots are split by level: above 2 the MSn text also shows the level, otherwise
            // the plain MS/MS text is used.
            if (scan.TypeMsLevel > 2) { // MSn scans
              sBuilder.AppendFormat(resources.ScanView.IDS_TT_MSX_SCAN, scan.TypeMsLevel, scan.MdroScan.Id);
            }
            else { //MSMS scan
              sBuilder.AppendFormat(resources.ScanView.IDS_TT_MSMSSCAN, scan.MdroScan.Id);
            }
            break;
          }
        case (Scan.SpotTypes_e.Survey): {
            sBuilder.AppendFormat(resources.ScanView.IDS_TT_SURVEYSCAN, scan.MdroScan.Id);
            break;
          }
        case (Scan.SpotTypes_e.Zoom): {
            sBuilder.AppendFormat(resources.ScanView.IDS_TT_ZOOMSCAN, scan.MdroScan.Id);
            break;
          }
        case (Scan.SpotTypes_e.Calibration): {
            sBuilder.AppendFormat(resources.ScanView.IDS_TT_CALIBRATION, scan.MdroScan.Id);
            break;
          }
      }

      // Retention time is read in seconds and formatted through the project's GeneralPrefs.
      sBuilder.AppendFormat(resources.ScanView.IDS_TT_RTTIME.FormatControlCharacters(),
                            scan.Source.Project.ProjectManager.DistillerData.GeneralPrefs.
                                          FormatScanViewNumber(scan.MdroScan[MDROUnits_e.mdroUnitsSeconds]));

      int cycle = -1;
      // Each label is added only when it is 0 or greater; -1 means the scan lacks that label.
      if ((cycle = scan.LabelCycle) > -1) {
        sBuilder.AppendFormat(resources.ScanView.IDS_TT_CYCLE.FormatControlCharacters(), cycle);
      }

      int function = -1;
      if ((function = scan.LabelFunction) > -1) {
        sBuilder.AppendFormat(resources.ScanView.IDS_TT_FUNCTION.FormatControlCharacters(), function);
      }

      int experiment = -1;
      if ((experiment = scan.LabelExperiment) > -1) {
        sBuilder.AppendFormat(resources.ScanView.IDS_TT_EXPERIMENT.FormatControlCharacters(), experiment);
      }

      int period = -1;
      if ((period = scan.LabelPeriod) > -1) {
        sBuilder.AppendFormat(resources.ScanView.IDS_TT_PERIOD.FormatControlCharacters(), period);
      }

      int index = -1;
      if ((index = scan.LabelIndex) > -1) {
        sBuilder.AppendFormat(resources.ScanView.IDS_TT_INDEX.FormatControlCharacters(), index);
      }

      int segment = -1;
      if ((segment = scan.LabelSegment) > -1) {
        sBuilder.AppendFormat(resources.ScanView.IDS_TT_SEGMENT.FormatControlCharacters(), segment);
      }

      int evmt = -1;
      if ((evmt = scan.LabelEvent) > -1) {
        sBuilder.AppendFormat(resources.ScanView.IDS_TT_EVENT.FormatControlCharacters(), evmt);
      }

      // Polarity and MS level lines need Type2 to be non-null. A polarity that is neither positive
      // nor negative adds nothing.
      if (scan.MdroScan.Type2 != null) {
        if (scan.TypeIonPolarity == mdroapi.mdroIonPolarity_e.mdroIonPolarityNeg) {
          sBuilder.Append(resources.ScanView.IDS_TT_NEGPOLARITY.FormatControlCharacters());
        }
        else if (scan.TypeIonPolarity == mdroapi.mdroIonPolarity_e.mdroIonPolarityPos) {
          sBuilder.Append(resources.ScanView.IDS_TT_POSPOLARITY.FormatControlCharacters());
        }
        if (scan.TypeMsLevel > 2) {
          sBuilder.AppendFormat(resources.ScanView.IDS_TT_MSLEVEL.FormatControlCharacters(), scan.TypeMsLevel);
        }
      }

      return sBuilder.ToString();
    }

    /// <summary>
    /// Gets the scan title for UI display.
    /// </summary>
    /// <param name="scan"></param>
    /// <returns></returns>
    public static string GetWindowTitle(this Scan scan) {
      StringBuilder sBuilder = new StringBuilder();

      // Combines the source's window title, the cached scan description and the retention time in
      // seconds through SCAN_TITLE_FORMAT.
      sBuilder.AppendFormat(resources.ScanView.SCAN_TITLE_FORMAT,
                            scan.Source.GetWindowTitle(),
                            scan.GetScanDescription(),
                            scan.MdroScan[MDROUnits_e.mdroUnitsSeconds]);

      return sBuilder.ToString();
    }

    internal static SourceTreeScanNode ToSourceTreeScanNode(this Scan scan) {
      SourceTreeScanNode node = null;
      int scanIndex = scan.Index;

      // Every branch assigns a node, so the result is never null. Unknown scan classes fall back
      // to a plain MS node.
      switch (scan.TypeClass) {
        case mdroapi.mdroScanClass_e.mdroScanClassCalib: {
            node = new SourceTreeCalibrationNode(scan, scanIndex);
            break;
          }
        case mdroapi.mdroScanClass_e.mdroScanClassMS: {
            int scanMsLevel = scan.TypeMsLevel;
            // MS-class scans are split by level: 1 or below gives an MS node, 2 gives an MS/MS
            // node, and 3 or above gives an MS3 node.
            if (scanMsLevel <= 1) {
              node = new SourceTreeMSNode(scan, scanIndex);
            } else if (scanMsLevel == 2) {
              node = new SourceTreeMSMSNode(scan, scanIndex);
            } else {
              node = new SourceTreeMS3Node(scan, scanIndex);
            }
            break;
          }
        case mdroapi.mdroScanClass_e.mdroScanClassNG: {
            node = new SourceTreeNGNode(scan, scanIndex);
            break;
          }
        case mdroapi.mdroScanClass_e.mdroScanClassNL: {
            node = new SourceTreeNLNode(scan, scanIndex);
            break;
          }
        case mdroapi.mdroScanClass_e.mdroScanClassSIM: {
            node = new SourceTreeSIMNode(scan, scanIndex);
            break;
          }
        case mdroapi.mdroScanClass_e.mdroScanClassSRM: {
            node = new SourceTreeSRMNode(scan, scanIndex);
            break;
          }
        case mdroapi.mdroScanClass_e.mdroScanClassZoom: {
            node = new SourceTreeZoomNode(scan, scanIndex);
            break;
          }
        default: {
            node = new SourceTreeMSNode(scan, scanIndex);
            break;
          }
      }
      return node;
    }

    /// <summary>
    /// Processes saved query for specified scan.
    /// </summary>
    /// <remarks>
    /// returnStatus variable <see cref="mdroapi.mdroProcessingStatus_e"/> value, need to check result status for mzLive data.
    /// </remarks>
    internal static PeakLists ProcessScan(this Scan scan, out mdroapi.mdroProcessingStatus_e returnStatus) {
      // API CODE/ScanViewItem in GEvHandler gets stuck waiting for API to reprocess the savedquery peak list.
      // Temporarily replace the ProgressPump with a new one.
      PurifierProgressPump oldProgressPump;
      PeakLists processedPeakList;
      // A null scan returns null with the error status, and no pump is swapped.
      if (scan != null) {
        oldProgressPump = scan.Source.Project.ProjectManager.ProgressPump;
        try {
          // The finally block restores the original pump even when processing throws, so the
          // project manager never keeps the temporary one.
          scan.Source.Project.ProjectManager.ProgressPump = new PurifierProgressPump();
          // Passing the same scan id as start and stop limits processing to this single scan.
          processedPeakList = scan.Source.Project.CallProcessScans(
                                          out returnStatus, // the returned processing status
                                          scan.MdroScanId, // findspec start scan num
                                          scan.MdroScanId, // findspec stop scan num
                                          null, // peak source
                                          false); // precursors
        }
        finally {
          scan.Source.Project.ProjectManager.ProgressPump = oldProgressPump;
        }
      } else {
        returnStatus = mdroapi.mdroProcessingStatus_e.mdroProcessingStatusError;
        return null;
      }
      return processedPeakList;
    }
  }
}
