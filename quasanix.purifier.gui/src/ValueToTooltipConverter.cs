/*
 * Builds a WPF tooltip for a grid cell from a multi-binding whose first value is the row object
 * and whose second is the DevExpress GridColumn. Peptide match rows in an "include_" column get
 * notes for user inclusion or exclusion, MS1 ratio statuses and outlier status of the ratio that
 * the column points to. Protein rows in a ratio column, or its "_sd" or "_n" companion, get a
 * p-value line. Lines are stacked in a vertical StackPanel, and a ToolTip is returned only when at
 * least one line was added, otherwise null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api;
using quasanix.purifier_api.Protein;
using static quasanix.purifier_api.QuantitationData;
using quasanix.purifier_api.Results;
using DevExpress.Xpf.Grid;
using quasanix.msparser;
using System.Linq;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui
{
    public class ValueToTooltipConverter : IMultiValueConverter
    {
        public Object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values == null || values.Length == 0) return null;
                if (values[0] == null) return null;

                StackPanel sp = new StackPanel { Orientation = Orientation.Vertical } ;

                if (values[0] is IQuantitationPeptideMatch)
                {
                    IQuantitationPeptideMatch match = values[0] as IQuantitationPeptideMatch;
                    // If values[1] is not a GridColumn, column is null and reading FieldName
                    // throws; the NullReferenceException handler below turns that into no tooltip.
                    GridColumn column = values[1] as GridColumn;
                    var method = match.Protein.Quantitation.GetQuantitationMethod();

                    if (column.FieldName.StartsWith("include_"))
                    {
                        // The text after "include_" is the report ratio number, e.g. "include_2"
                        // gives 2.
                        int index = column.FieldName.Replace("include_","").ToInt(0);
                        // Averaged quantitation passes an empty ratio name instead of looking a
                        // ratio up by number.
                        var rationame = match.Protein.Quantitation.IsAverage ? "" : method.getReportRatioByNumber(index).getName();

                        // The exclusion and inclusion checks run independently, so both lines can
                        // appear.
                        if (match.Protein.Quantitation.IsPeptideRatioUserExcluded(match.Key, rationame,
                            match.Protein.Accession, match.Protein.DB))
                        {
                            sp.Children.Add(new TextBlock { Text = Purifier.IDS_RSEXCLUDEDBYUSER});
                        }
                        if (match.Protein.Quantitation.IsPeptideRatioUserIncluded(match.Key, rationame,
                            match.Protein.Accession, match.Protein.DB))
                        {
                            sp.Children.Add(new TextBlock { Text = Purifier.IDS_RSINCLUDEDBYUSER});
                        }

                        // Tracks whether the MS1 statuses already reported an outlier, so the
                        // protein ratio's outlier keys are not scanned and the outlier line is not
                        // added twice.
                        bool isoutlier = false;
                        if (match is MS1QuantMatch)
                        {
                            var statuses = (match as MS1QuantMatch).GetRatioStatuses(rationame,method);
                            foreach (string status in statuses)
                            {
                                // Statuses equal to the OK text add no line; every other status,
                                // outlier included, is shown.
                                if (status != Purifier.TXT_OK)
                                {
                                    if (status == Purifier.IDS_RSOUTLIER)
                                    {
                                        isoutlier = true;
                                    }
                                    sp.Children.Add(new TextBlock { Text = status });
                                }
                            }
                        }
                        if (!isoutlier)
                        {

                            var ratio = match.Protein.Quantitation.GetProteinRatio(match.Protein.Accession, match.Protein.DB, rationame);
                            var outl = ratio.getOutlierKeys();
                            for (int i = 0; i < outl.size(); i++)
                            {
                                // Stops at the first key equal to this peptide's key, so the
                                // outlier line is added at most once.
                                if (outl.get(i).CompareEquals(match.Key))
                                {
                                    sp.Children.Add(new TextBlock { Text = Purifier.IDS_RSOUTLIER });
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (values[0] is QuantitationProtein)
                {
                    QuantitationProtein match = values[0] as QuantitationProtein;
                    GridColumn column = values[1] as GridColumn;
                    var method = match.Quantitation.GetQuantitationMethod();
                    var fieldname = column.FieldName;
                    // Strips the last underscore suffix so companion columns map to their ratio,
                    // e.g. "R1_sd" becomes "R1".
                    if (fieldname.EndsWith("_sd") || fieldname.EndsWith("_n"))
                        fieldname = fieldname.Substring(0,fieldname.LastIndexOf("_"));
                    // Columns whose name is not one of the method's ratio names get no tooltip.
                    if (method.GetRatioNames().Contains(fieldname))
                    { 
                        var ratio = match.GetRatio(fieldname);
                        string p_err;
                        double p = ratio.getHypothesisPvalue(out p_err);
                        var pvalue = string.Empty;
                        if (p_err.IsNullOrWhiteSpace())
                        {
                            // The p-value is shown as N/A for weighted protein ratios, a sample
                            // size of 1, a ratio whose value and standard deviation are both 1, or
                            // a ratio the method reports as X over X.
                            if ((method.GetProteinRatioType() == ProteinRatioType_e.weighted) || ratio.getSampleSize() == 1 || (ratio.getStandardDeviation() == 1 && ratio.getValue() == 1) || method.IsRatioXoverX(ratio.getRatioName()))
                            {
                                pvalue = String.Format(Purifier.TXT_PVALUE_TT, "N/A");
                            }
                            else
                            {
                                var asnumber = p.ToString("F" + PurifierGUISettings.QuantitationTablesDecimalPlaces);
                                // If fixed-point rounding hides the value, exponential form is
                                // used instead, e.g. 0.00001 with 3 places gives "0.000", so it
                                // becomes "1.000E-005".
                                if (asnumber.ToDouble(0) == 0)
                                {
                                    asnumber = p.ToString("E" + PurifierGUISettings.QuantitationTablesDecimalPlaces);
                                }
                                pvalue = String.Format(Purifier.TXT_PVALUE_TT, asnumber);                                
                            }
                        }
                        else
                        {
                            // When the p-value calculation reports an error, that error text is
                            // shown in place of the value.
                            pvalue = p_err;
                        }
                        sp.Children.Add(new TextBlock { Text = pvalue });
                    }
                }

                // Returning null rather than an empty ToolTip means the cell shows no tooltip at
                // all.
                if (sp.Children.Count > 0)
                {
                    return new ToolTip { Content = sp };
                }
                return null;
                                
            }
            catch (NullReferenceException)
            {
                // Only null references are swallowed; any other exception propagates to the
                // binding.
                return null;
            } 
        }

        public Object[] ConvertBack(Object values, Type[] targetTypes, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The tooltip is display only, so there is nothing to convert back.
            throw new NotSupportedException();
        }
    }
}
