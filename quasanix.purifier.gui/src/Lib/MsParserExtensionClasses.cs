/*
 * Turns the parser library's quantitation-method objects (the ms_quant_* types) into nested
 * PurifierTreeViewItem nodes for a tree editor, and adds some peptide, modification and enum
 * display helpers. The method-level builder walks the method's protocol, components, ratios,
 * integration, quality, outliers and normalisation, calling the type-specific overloads below.
 * Each overload returns a node or a node list for its caller to attach. Editable nodes are handed
 * their model object and a setter name through SetSetMethodString, and most builders pass
 * isreadonly down to their children. The isotope-correction validator reads sibling nodes back out
 * of the finished tree, so it depends on the node shape that the component builder creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using quasanix.msparser;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Utilities;
using static quasanix.purifier_api.QuantitationData;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Lib
{
    /// <summary>
    /// This class contains extension methods for classes using XXLib.
    /// It is placed here (in GUI) because that is the library that depends on XX.
    /// </summary>
    public static class MsParserExtensionClasses
    {
        #region Quantitation Tree ToTreeView Methods
        /// <summary>
        /// Builds the top-level node list for a quantitation method; a null method gives an empty
        /// list. In replicate-ratio mode only a report-ratios node is returned. Otherwise the list
        /// starts with a method-settings node and then the protocol. Protocols without an average
        /// section also get components and report ratios. Integration and quality follow when
        /// present, and outliers plus normalisation end the list for non-average protocols.
        /// isreadonly decides which value nodes are editable.
        /// </summary>
        public static List<PurifierTreeViewItem> ToPurifierTreeViewItems(this ms_quant_method method, bool isreadonly, bool isReplicateRatiosOnly = false)
        {
            var list = new List<PurifierTreeViewItem>();
            if (method != null)
            {
                // Early return: the caller gets one expanded ratios node with its ratio children.
                // The method-settings node, every other section and the label-width pass below are
                // all skipped in this mode.
                if (isReplicateRatiosOnly)
                {
                    var replicateRatioNode = new PurifierTreeViewItem(Purifier.IDH_REPORT_RATIOS, true);
                    // Puts the AddRatio action on the group node, the same action set the ratios
                    // group gets in the full layout further down.
                    replicateRatioNode.SetQuantTreeNodeActions(new[] { QuantitationMethodTree.ItemActions_e.AddRatio });
                    list.Add(replicateRatioNode);
                    for (int iRatio = 0; iRatio < method.getNumberOfReportRatios(); iRatio++)
                    {
                        // Each ratio subtree receives the method, so its numerator and denominator
                        // selectors can list the method's component names.
                        replicateRatioNode.Items.Add(ToPurifierTreeViewItems(method.getReportRatioByNumber(iRatio), method, isreadonly));
                    }
                    replicateRatioNode.IsExpanded = true;
                    return list;
                }

                // Holds the flags and thresholds that belong to the method itself; its children
                // are appended in display order.
                var methodNode = new PurifierTreeViewItem(Purifier.TXT_METHOD, true);
                list.Add(methodNode);

                // The second argument here is false rather than !isreadonly, so this node does not
                // follow isreadonly the way its sibling settings do.
                PurifierTreeViewItem item = new PurifierTreeViewItem(method.isConstrainSearch(), false, Purifier.IDH_CONSTRAIN_SEARCH);
                item.SetHelpTextString(HtmlFormattedText.TXT_CONSTRAIN_SEARCH_HELP);
                item.SetSetMethodString("setConstrainSearch", method);
                methodNode.Items.Add(item);

                // The choice list depends on the protocol. When an average section exists, only
                // the average ratio type is offered; otherwise every member except unknown is
                // offered. For example, a protocol with no average section lists all members other
                // than unknown, and the value from GetProteinRatioType is preselected.
                item = new PurifierTreeViewItem(
                    EnumExtensions.GetEnumerator<ProteinRatioType_e>(ProteinRatioType_e.unknown).Where(e =>
                            method.getProtocol().getAverage() != null ? e == ProteinRatioType_e.average :
                                                                        e != ProteinRatioType_e.unknown),
                    method.GetProteinRatioType(), !isreadonly, Purifier.IDH_PROTEIN_RATIO_TYPE);
                item.SetHelpTextString(HtmlFormattedText.TXT_PROTEIN_RATIO_TYPE_HELP);
                item.SetSetMethodString("setProteinRatioType", method);
                methodNode.Items.Add(item);

                item = new PurifierTreeViewItem(EnumExtensions.GetEnumerator<ProteinScoreType_e>(ProteinScoreType_e.Unknown), method.GetProteinScoreType(), !isreadonly, Purifier.IDH_PROTEIN_SCORE_TYPE);
                item.SetHelpTextString(HtmlFormattedText.TXT_PROTEIN_SCORE_TYPE_HELP);
                item.SetSetMethodString("setProtScoreType", method);
                methodNode.Items.Add(item);

                item = new PurifierTreeViewItem(method.getShowSubSets().ToDouble(0), !isreadonly, Purifier.IDH_SHOW_SUBSETS, typeof(double), 0, 1);
                item.SetHelpTextString(HtmlFormattedText.TXT_SHOW_SUBSETS_HELP);
                item.SetSetMethodString("setShowSubSets", method);
                methodNode.Items.Add(item);

                // Adding the item before setting its help and setter gives the same result as in
                // the other blocks, because the list holds the same object that is configured
                // afterwards.
                item = new PurifierTreeViewItem(method.isRequireBoldRed(), !isreadonly, Purifier.IDH_REQUIRE_BOLD_RED);
                methodNode.Items.Add(item);
                item.SetHelpTextString(HtmlFormattedText.TXT_REQUIRE_BOLD_RED_HELP);
                item.SetSetMethodString("setRequireBoldRed", method);

                // Minimum peptides is an integer field with a lower limit of 1.
                item = new PurifierTreeViewItem(method.getMinNumPeptides(), !isreadonly, Purifier.IDH_MINIMUM_PEPTIDES, typeof(int), 1);
                item.SetHelpTextString(HtmlFormattedText.TXT_MIN_PEPTIDES_HELP);
                item.SetSetMethodString("setMinNumPeptides", method);
                methodNode.Items.Add(item);

                item = new PurifierTreeViewItem(method.getSigThresholdValue().ToDouble(.05), !isreadonly, Purifier.IDH_SIGNIFICANCE_THRESHOLD, typeof(double), 1e-18, 1);
                item.SetHelpTextString(HtmlFormattedText.TXT_SIG_THRESHOLD_HELP);
                item.SetSetMethodString("setSigThresholdValue", method);
                methodNode.Items.Add(item);

                // Composition and sequence qualifiers are shown read-only and only when present. A
                // blank composition string adds no node, and zero sequence qualifiers means no
                // group node is added.
                if (!method.getComp().IsNullOrWhiteSpace())
                {
                    item = new PurifierTreeViewItem(false, false, null, Purifier.IDH_COMP_QUALIFIER, method.getComp());
                    item.SetHelpTextString(HtmlFormattedText.TXT_COMP_QUALIFIER_HELP);
                    methodNode.Items.Add(item);
                }

                if (method.getNumberOfSeqs() > 0)
                {
                    var seqsNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_SEQ_QUALIFIERS);
                    methodNode.Items.Add(seqsNode);
                    for (int iqual = 0; iqual < method.getNumberOfSeqs(); iqual++)
                    {
                        var item2 = new PurifierTreeViewItem(false, false, null, Purifier.IDH_SEQ_QUALIFIER, method.getSeq(iqual));
                        item2.SetHelpTextString(HtmlFormattedText.TXT_SEQ_QUALIFIER_HELP);
                        seqsNode.Items.Add(item2);
                    }
                }

                // The modification-groups subtree comes from
                // ModificationGroupsToPurifierTreeViewItems, which builds each group with its
                // default read-only setting.
                if (method.getNumberOfModificationGroups() > 0)
                {
                    methodNode.Items.Add(method.ModificationGroupsToPurifierTreeViewItems());
                }

                // The protocol node is appended right after the method node, so the list order is
                // method, then protocol, then the remaining sections.
                if (method.getProtocol() != null)
                {
                    list.Add(method.getProtocol().ToPurifierTreeViewItems(isreadonly));
                }

                // acwAverage decides the layout of the rest of the list. A non-null average
                // section suppresses the components, report ratios, outliers and normalisation
                // sections.
                var acwAverage = method.getProtocol().getAverage();
                if (acwAverage == null)
                {
                    var protocolNode = new PurifierTreeViewItem(Purifier.IDH_COMPONENTS, true);
                    list.Add(protocolNode);

                    // Each component becomes one child of the components group, in the model's
                    // order.
                    for (int iComponent = 0; iComponent < method.getNumberOfComponents(); iComponent++)
                    {
                        protocolNode.Items.Add(method.getComponentByNumber(iComponent).ToPurifierTreeViewItems(isreadonly));
                    }

                    var reportRatiosNode = new PurifierTreeViewItem(Purifier.IDH_REPORT_RATIOS, true);
                    reportRatiosNode.SetQuantTreeNodeActions(new[] { QuantitationMethodTree.ItemActions_e.AddRatio });
                    list.Add(reportRatiosNode);

                    // Ratios are built with the same overload as in replicate-ratio mode, so both
                    // layouts produce identical ratio subtrees.
                    for (int iRatio = 0; iRatio < method.getNumberOfReportRatios(); iRatio++)
                    {
                        reportRatiosNode.Items.Add(ToPurifierTreeViewItems(method.getReportRatioByNumber(iRatio), method, isreadonly));
                    }
                }

                // Integration settings are flattened into one group. IsReplicate() is passed so
                // the integration builder can lock the elution-shift flag and extend help texts
                // for replicate methods.
                if (method.getIntegration() != null)
                {
                    var xicNode = new PurifierTreeViewItem(Purifier.TXT_INTEGRATION, true);
                    list.Add(xicNode);
                    foreach (PurifierTreeViewItem pti in method.getIntegration().ToPurifierTreeViewItems(isreadonly,
                        method.IsReplicate()))
                    {
                        xicNode.Items.Add(pti);
                    }
                }

                if (method.getQuality() != null)
                {
                    var qualNode = new PurifierTreeViewItem(Purifier.TXT_QUALITY, true);
                    list.Add(qualNode);
                    // The quality builder also receives the method, because it needs the MS2 test
                    // and the method-level exclusions.
                    foreach (PurifierTreeViewItem pti in method.getQuality().ToPurifierTreeViewItems(method, isreadonly))
                    {
                        qualNode.Items.Add(pti);
                    }
                }

                // This second acwAverage check comes after integration and quality, so for
                // non-average protocols the outliers and normalisation sections are the last
                // entries in the list.
                if (acwAverage == null)
                {
                    var outliersNode = new PurifierTreeViewItem(Purifier.TXT_OUTLIERS, true);
                    outliersNode.Items.Add(method.getOutliers().ToPurifierTreeViewItem(isreadonly));
                    list.Add(outliersNode);

                    // Building the tree writes to the model. A method without normalisation
                    // receives a new ms_quant_normalisation set to NormalisationMethod_e.none,
                    // which gives the section an object to bind setters to. As a result, the
                    // caller's method is changed even if nothing is edited.
                    if (method.getNormalisation() == null)
                    {
                        method.setNormalisation(new ms_quant_normalisation());
                        method.SetNormalisationMethod(NormalisationMethod_e.none);
                    }

                    var normalizationNode = new PurifierTreeViewItem(Purifier.IDH_NORMALISATION, true);
                    normalizationNode.SetQuantTreeNodeActions(new[] { QuantitationMethodTree.ItemActions_e.DefinePeptides, QuantitationMethodTree.ItemActions_e.DefineProteins });
                    list.Add(normalizationNode);
                    // Passes whether the protocol has a reporter section; only then does the
                    // normalisation method list include the protein option.
                    foreach (PurifierTreeViewItem pti in method.getNormalisation().ToPurifierTreeViewItems(isreadonly, method.getProtocol().getReporter() != null))
                    {
                        normalizationNode.Items.Add(pti);
                    }
                }
                // Each top-level node is walked from level 0. Roots keep their width, and every
                // descendant is adjusted for its depth. This runs after all sections are attached,
                // so nested nodes are included.
                foreach (PurifierTreeViewItem purifierTreeViewItem in list)
                {
                    adjustLabelCellWidth(purifierTreeViewItem, 0);
                }

                // Only the method-settings node is expanded here; this method does not expand the
                // other sections.
                methodNode.IsExpanded = true;
            }
            return list;
        }

        /// <summary>
        /// Walks a node and its descendants recursively, calling AdjustLeftGridWidth with the depth
        /// for every node below the starting one. For example, a grandchild of a root gets
        /// AdjustLeftGridWidth(2, false). Children that are not PurifierTreeViewItem are skipped
        /// together with their subtrees.
        /// </summary>
        private static void adjustLabelCellWidth(PurifierTreeViewItem node, int level)
        {
            if (level > 0)
            {
                node.AdjustLeftGridWidth(level, false);
            }
            foreach (var nextNode in node.Items)
            {
                if (nextNode is PurifierTreeViewItem)
                {
                    adjustLabelCellWidth(nextNode as PurifierTreeViewItem, level + 1);
                }
            }
        }

        /// <summary>
        /// Produces the normalisation method selector, followed by optional peptide and protein
        /// lists. The method choices leave out protein unless isreporter is true. A null
        /// normalisation still gets a selector, with none's field name used for preselection, but
        /// no child lists.
        /// </summary>
        public static List<PurifierTreeViewItem> ToPurifierTreeViewItems(this ms_quant_normalisation normalisation, bool isreadonly, bool isreporter)
        {
            List<PurifierTreeViewItem> list = new List<PurifierTreeViewItem>();

            var methodEnum = isreporter ?
                EnumExtensions.GetEnumerator<NormalisationMethod_e>(NormalisationMethod_e.none) :
                EnumExtensions.GetEnumerator<NormalisationMethod_e>(NormalisationMethod_e.none).Where(e => e != NormalisationMethod_e.protein);

            // Preselection compares each enum member's field name with the stored method string.
            // If the stored string matches none of the offered values, for example protein when
            // isreporter is false, FirstOrDefault returns default(NormalisationMethod_e).
            NormalisationMethod_e selection = methodEnum.Where(m => m.GetFieldName() == (normalisation == null ? NormalisationMethod_e.none.GetFieldName() : normalisation.getMethod())).FirstOrDefault();

            var methodNode = new PurifierTreeViewItem(methodEnum, selection, !isreadonly, Purifier.IDH_NORMALISATION_METHOD);
            methodNode.SetHelpTextString(HtmlFormattedText.TXT_NORMALISATION_METHOD_HELP);
            methodNode.SetSetMethodString("setMethod", normalisation);
            // The method node gets the same peptide and protein definition actions as the
            // normalisation group node built by the method-level builder.
            methodNode.SetQuantTreeNodeActions(new[] { QuantitationMethodTree.ItemActions_e.DefinePeptides, QuantitationMethodTree.ItemActions_e.DefineProteins });
            list.Add(methodNode);
            if (normalisation != null)
            {
                // Peptide and protein lists are added only when the model reports having them;
                // each list comes back as one group node.
                if (normalisation.havePeptides())
                {
                    list.Add(ToPurifierTreeViewItems(normalisation.getPeptides(), isreadonly));
                }

                if (normalisation.haveProteins())
                {
                    list.Add(ToPurifierTreeViewItems(normalisation.getProteins(), isreadonly));
                }
            }

            return list;
        }

        /// <summary>
        /// Builds the protein accession group, with one editable child per protein. Unlike the
        /// peptides builder, this one uses proteins without a null check, so it is called only
        /// after haveProteins returns true.
        /// </summary>
        public static PurifierTreeViewItem ToPurifierTreeViewItems(this ms_quant_normalisation_proteins proteins, bool isreadonly)
        {
            var node = new PurifierTreeViewItem(false, !isreadonly, null, Purifier.IDH_NORMALISATION_PROTEINS);
            node.SetHelpTextString(HtmlFormattedText.TXT_NORMALISATION_PROTEINS_HELP);
            node.SetSetMethodString("setProteins", proteins);
            for (int i = 0; i < proteins.getNumberOfProteins(); i++)
            {
                node.Items.Add(ToPurifierTreeViewItem(proteins.getProtein(i), isreadonly));
            }
            // AddProtein and Delete are offered both on the group and on each protein child.
            node.SetQuantTreeNodeActions(new[] { QuantitationMethodTree.ItemActions_e.AddProtein, QuantitationMethodTree.ItemActions_e.Delete });
            return node;
        }
        public static PurifierTreeViewItem ToPurifierTreeViewItems(this ms_quant_normalisation_peptides peptides, bool isreadonly)
        {
            var node = new PurifierTreeViewItem(false, !isreadonly, null, Purifier.IDH_NORMALISATION_PEPTIDES);
            node.SetHelpTextString(HtmlFormattedText.TXT_NORMALISATION_PEPTIDES_HELP);
            node.SetSetMethodString("setPeptides", peptides);
            // The null and count checks mean an absent or empty peptide list still yields a group
            // node, just without children.
            if (peptides != null && peptides.getNumberOfPeptides() > 0)
            {
                for (int i = 0; i < peptides.getNumberOfPeptides(); i++)
                {
                    node.Items.Add(ToPurifierTreeViewItem(peptides.getPeptide(i), isreadonly));
                }
            }

            node.SetQuantTreeNodeActions(new[] { QuantitationMethodTree.ItemActions_e.AddPeptide, QuantitationMethodTree.ItemActions_e.Delete });
            return node;
        }

        /// <summary>
        /// Each accession is an editable string node with no limits. EmptyStringCheck is attached
        /// as a value validator, and the node is bound to setAccession on this protein.
        /// </summary>
        public static PurifierTreeViewItem ToPurifierTreeViewItem(this ms_quant_normalisation_protein protein, bool isreadonly)
        {
            var node = new PurifierTreeViewItem(protein.getAccession(), !isreadonly, Purifier.IDH_NORMALISATION_PROTEIN, typeof(string), null, null);
            node.SetHelpTextString(HtmlFormattedText.TXT_NORMALISATION_PROTEIN_HELP);
            node.SetQuantTreeNodeActions(new[] { QuantitationMethodTree.ItemActions_e.AddProtein, QuantitationMethodTree.ItemActions_e.Delete });
            node.IsItemValueValidHandler += QuantitationMethodDlg.EmptyStringCheck;
            node.SetSetMethodString("setAccession", protein);
            return node;
        }
        /// <summary>
        /// Mirrors the protein node for peptide sequences, using setSequence, the AddPeptide and
        /// Delete actions, and the same empty-string validator.
        /// </summary>
        public static PurifierTreeViewItem ToPurifierTreeViewItem(this ms_quant_normalisation_peptide peptide, bool isreadonly)
        {
            var node = new PurifierTreeViewItem(peptide.getSequence(), !isreadonly, Purifier.IDH_NORMALISATION_PEPTIDE, typeof(string), null, null);
            node.SetHelpTextString(HtmlFormattedText.TXT_NORMALISATION_PEPTIDE_HELP);
            node.SetSetMethodString("setSequence", peptide);
            node.SetQuantTreeNodeActions(new[] { QuantitationMethodTree.ItemActions_e.AddPeptide, QuantitationMethodTree.ItemActions_e.Delete });
            node.IsItemValueValidHandler += QuantitationMethodDlg.EmptyStringCheck;
            return node;
        }

        /// <summary>
        /// Builds the outlier method selector. The preselected value is the member whose field name
        /// equals the stored method string, or default(OutlierRemovalMethod_e) when none matches.
        /// </summary>
        public static PurifierTreeViewItem ToPurifierTreeViewItem(this ms_quant_outliers outliers, bool isreadonly)
        {
            var outliersEnum = EnumExtensions.GetEnumerator<OutlierRemovalMethod_e>(OutlierRemovalMethod_e.Unknown);
            var selection = outliersEnum.Where(m => m.GetFieldName() == outliers.getMethod()).FirstOrDefault();

            var node = new PurifierTreeViewItem(outliersEnum, selection, !isreadonly, Purifier.IDH_OUTLIER_METHOD);
            node.SetHelpTextString(HtmlFormattedText.TXT_OUTLIER_METHOD_HELP);
            node.SetSetMethodString("setMethod", outliers);
            return node;
        }

        /// <summary>
        /// Builds the quality filter nodes in a fixed order. The isolated-precursor, minimum A1 and
        /// intensity nodes are editable only when isreadonly is false and the method is not an MS2
        /// quantitation method. The peptide threshold and unique-sequence nodes depend on
        /// isreadonly alone. The method's exclusions are appended read-only at the end.
        /// </summary>
        public static List<PurifierTreeViewItem> ToPurifierTreeViewItems(this ms_quant_quality quality, ms_quant_method method, bool isreadonly)
        {
            List<PurifierTreeViewItem> list = new List<PurifierTreeViewItem>();

            // Minimum precursor charge is an integer with a lower limit of 1.
            var minPreChargeTest = new PurifierTreeViewItem(quality.getMinPrecursorCharge(), !isreadonly, Purifier.IDH_MIN_PRECURSOR_CHARGE, typeof(int), 1);
            minPreChargeTest.SetHelpTextString(HtmlFormattedText.TXT_MIN_PRECURSOR_CHARGE_HELP);
            minPreChargeTest.SetSetMethodString("setMinPrecursorCharge", quality);
            list.Add(minPreChargeTest);

            // The isolated-precursor flag and its threshold share the fraction help text; the
            // threshold is limited to 0 through 1.
            var isolatedPrecursorTest = new PurifierTreeViewItem(quality.isIsolatedPrecursor(), !isreadonly && !method.IsMS2QuantMethod(), Purifier.TXT_FRACTION);
            isolatedPrecursorTest.SetHelpTextString(HtmlFormattedText.TXT_FRACTION_THRESHOLD_HELP);
            isolatedPrecursorTest.SetSetMethodString("setIsolatedPrecursor", quality);
            list.Add(isolatedPrecursorTest);

            var isolatedPrecursorThresholdTest = new PurifierTreeViewItem(quality.getIsolatedPrecursorThreshold(), !isreadonly && !method.IsMS2QuantMethod(), Purifier.IDH_FRACTION_THRESHOLD, typeof(double), 0, 1);
            isolatedPrecursorThresholdTest.SetHelpTextString(HtmlFormattedText.TXT_FRACTION_THRESHOLD_HELP);
            isolatedPrecursorThresholdTest.SetSetMethodString("setIsolatedPrecursorThreshold", quality);
            list.Add(isolatedPrecursorThresholdTest);

            // Minimum A1 passes null for both limits, so no range is given.
            var minA1Test = new PurifierTreeViewItem(quality.getMinimumA1().ToDouble(0), !isreadonly && !method.IsMS2QuantMethod(), Purifier.IDH_MINIMUM_A1, typeof(double), null, null);
            minA1Test.SetHelpTextString(HtmlFormattedText.TXT_MINIMUM_A1_HELP);
            minA1Test.SetSetMethodString("setMinimumA1", quality);
            list.Add(minA1Test);
            // The two intensity nodes are added only when the quantitation schema version returned
            // for these arguments has a minor number of 4 or more. With a minor number of 3, for
            // example, the quality list has no intensity entries.
            if (XmlSchemaUtils.GetSchemaVersion(XmlSchemaUtils.Schema_e.Quantitation,
                                                2,
                                                null).Minor >= 4)
            {
                // precursor intensity
                var intensityTest = new PurifierTreeViewItem(quality.isTotalIntensity(), !isreadonly && !method.IsMS2QuantMethod(), Purifier.TXT_INTENSITY);
                intensityTest.SetHelpTextString(HtmlFormattedText.TXT_INTENSITY_THRESHOLD_HELP);
                intensityTest.SetSetMethodString("setTotalIntensity", quality);
                list.Add(intensityTest);

                // The intensity threshold has a lower limit of 0 and no upper limit.
                var intensityThresholdTest = new PurifierTreeViewItem(quality.getTotalIntensityThreshold().ToDouble(0), !isreadonly && !method.IsMS2QuantMethod(), Purifier.IDH_INTENSITY_THRESHOLD, typeof(double), 0, null);
                intensityThresholdTest.SetHelpTextString(HtmlFormattedText.TXT_INTENSITY_THRESHOLD_HELP);
                intensityThresholdTest.SetSetMethodString("setTotalIntensityThreshold", quality);
                list.Add(intensityThresholdTest);
            }

            // Each peptide threshold type is paired with its quality-method string. The stored
            // threshold type is matched against that string, and Item2 is named as both the
            // display member and the bound member, so the strings are shown rather than enum
            // names. If nothing matches, the selection is null.
            var peptideThreshold = EnumExtensions.GetEnumerator<PeptideThresholdType_e>(PeptideThresholdType_e.None).Select(e => new Tuple<PeptideThresholdType_e, string>(e, e.ToQualityMethodString()));
            var pepThresholdTypesTest = new PurifierTreeViewItem(peptideThreshold, peptideThreshold.Where(t => t.Item2 == quality.getPepThresholdType()).FirstOrDefault(), !isreadonly, Purifier.IDH_PEPTIDE_THRESHOLD_TYPE, typeof(string), "Item2", "Item2");
            pepThresholdTypesTest.SetHelpTextString(HtmlFormattedText.TXT_PEPTIDE_THRESHOLD_TYPE_HELP);
            pepThresholdTypesTest.SetSetMethodString("setPepThresholdType", quality);
            list.Add(pepThresholdTypesTest);

            // The peptide threshold value has a lower limit of 1e-18, which excludes zero, and no
            // upper limit.
            var pepThresholdValueTest = new PurifierTreeViewItem(quality.getPepThresholdValue().ToDouble(0), !isreadonly, Purifier.IDH_PEPTIDE_THRESHOLD_VALUE, typeof(double), (double)1e-18, null);
            pepThresholdValueTest.SetHelpTextString(HtmlFormattedText.TXT_PEPTIDE_THRESHOLD_VALUE_HELP);
            pepThresholdValueTest.SetSetMethodString("setPepThresholdValue", quality);
            list.Add(pepThresholdValueTest);

            var uniquePepSeqTest = new PurifierTreeViewItem(quality.isUniquePepseq(), !isreadonly, Purifier.IDH_UNIQUE_PEPSEQ);
            uniquePepSeqTest.SetHelpTextString(HtmlFormattedText.TXT_UNIQUE_PEPSEQ_HELP);
            uniquePepSeqTest.SetSetMethodString("setUniquePepseq", quality);
            list.Add(uniquePepSeqTest);

            // Exclusions are listed read-only under a single group node, and only when the method
            // has at least one.
            if (method.getNumberOfExclusions() > 0)
            {
                var exclusionsTest = new PurifierTreeViewItem(false, false, null, Purifier.TXT_EXCLUSIONS);
                list.Add(exclusionsTest);
                for (int i = 0; i < method.getNumberOfExclusions(); i++)
                {
                    var item = new PurifierTreeViewItem(false, false, null, Purifier.TXT_EXCLUSION, method.getExclusion(i));
                    item.SetHelpTextString(HtmlFormattedText.TXT_EXCLUSION_HELP);
                    exclusionsTest.Items.Add(item);
                }
            }

            return list;
        }

        /// <summary>
        /// Builds the integration nodes. When the stored method is Unknown, the list holds only a
        /// read-only selector offering Unknown. Otherwise the selector offers every known method,
        /// and the source, ratio, elution, correlation, XIC and charge-state nodes follow.
        /// isReplicate locks the elution-shift flag and extends several help texts.
        /// </summary>
        public static List<PurifierTreeViewItem> ToPurifierTreeViewItems(this ms_quant_integration integration, bool isreadonly, bool isReplicate)
        {
            List<PurifierTreeViewItem> list = new List<PurifierTreeViewItem>();

            // The choice list is every member except Unknown when the method is known. When it is
            // not known, Yield supplies a single Unknown entry, so an unknown method cannot be
            // switched from this node.
            var integrationEnum = (integration.GetMethod() != IntegrationMethod_e.Unknown) ?
                EnumExtensions.GetEnumerator<IntegrationMethod_e>(IntegrationMethod_e.Unknown).Where(e => e != IntegrationMethod_e.Unknown) :
                ExtensionMethods.Yield(IntegrationMethod_e.Unknown);

            // The selector is read-only whenever the method is Unknown, regardless of isreadonly.
            var methodTest = new PurifierTreeViewItem(integrationEnum, integration.GetMethod(), integration.GetMethod() != IntegrationMethod_e.Unknown ? !isreadonly : false, Purifier.IDH_INTEGRATION_METHOD);
            methodTest.SetHelpTextString(HtmlFormattedText.TXT_INTEGRATION_METHOD_HELP);
            methodTest.SetSetMethodString("setMethod", integration);
            list.Add(methodTest);

            if (integration.GetMethod() != IntegrationMethod_e.Unknown)
            {
                var sourceTest = new PurifierTreeViewItem(EnumExtensions.GetEnumerator<IntegrationSource_e>(IntegrationSource_e.Unknown), integration.GetSource(), !isreadonly, Purifier.IDH_INTEGRATION_SOURCE);
                sourceTest.SetHelpTextString(HtmlFormattedText.TXT_INTEGRATION_SOURCE_HELP);
                sourceTest.SetSetMethodString("setSource", integration);
                list.Add(sourceTest);

                var computeRatioTest = new PurifierTreeViewItem(integration.isSimpleRatio(), !isreadonly, Purifier.IDH_SIMPLE_RATIO);
                computeRatioTest.SetHelpTextString(HtmlFormattedText.TXT_SIMPLE_RATIO_HELP);
                computeRatioTest.SetSetMethodString("setSimpleRatio", integration);
                list.Add(computeRatioTest);

                // For replicate methods this flag is read-only, and its help text gets the
                // deprecated-replicate note appended.
                var allowElutionShiftTest = new PurifierTreeViewItem(integration.isAllowElutionShift(), !isreadonly && !isReplicate, Purifier.IDH_ALLOW_ELUTION_SHIFT);
                if (isReplicate)
                {
                    allowElutionShiftTest.SetHelpTextString(string.Format("{0}{1}",
                        HtmlFormattedText.TXT_ALLOW_ELUTION_SHIFT_HELP,
                        HtmlFormattedText.TXT_DEPRECATED_REPLICATE));
                }
                else
                {
                    allowElutionShiftTest.SetHelpTextString(HtmlFormattedText.TXT_ALLOW_ELUTION_SHIFT_HELP);
                }
                allowElutionShiftTest.SetSetMethodString("setAllowElutionShift", integration);
                list.Add(allowElutionShiftTest);

                // The elution time delta group exists only when a delta is set. It holds a value
                // node with a lower limit of 0.0 and a unit selector. For replicate methods, the
                // group, value and unit help texts all get the used-range note appended.
                if (integration.getElutionTimeDelta() != null)
                {
                    var elutionTimeDeltaNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_ELUTION_TIME_DELTA);
                    if (isReplicate)
                    {
                        elutionTimeDeltaNode.SetHelpTextString(HtmlFormattedText.TXT_ELUTION_DELTA_HELP +
                                                               HtmlFormattedText.TXT_REPLICATE_USED_RANGE);
                    }
                    else
                    {
                        elutionTimeDeltaNode.SetHelpTextString(HtmlFormattedText.TXT_ELUTION_DELTA_HELP);
                    }
                    list.Add(elutionTimeDeltaNode);

                    var deltaTest = new PurifierTreeViewItem(integration.getElutionTimeDelta().ToDouble(0), !isreadonly, Purifier.IDH_ELUTION_TIME_DELTA, typeof(double), 0.0);
                    if (isReplicate)
                    {
                        deltaTest.SetHelpTextString(HtmlFormattedText.TXT_ELUTION_DELTA_HELP +
                                                    HtmlFormattedText.TXT_REPLICATE_USED_RANGE);
                    }
                    else
                    {
                        deltaTest.SetHelpTextString(HtmlFormattedText.TXT_ELUTION_DELTA_HELP);
                    }
                    deltaTest.SetSetMethodString("setElutionTimeDelta", integration);
                    elutionTimeDeltaNode.Items.Add(deltaTest);
                    // The units are a fixed list of four strings, and the stored unit string is
                    // passed as the selection.
                    var unitTest = new PurifierTreeViewItem(new[] { "seconds", "minutes", "%", "ppm" }, integration.getElutionTimeDeltaUnit(), !isreadonly, Purifier.TXT_UNIT);
                    if (isReplicate)
                    {
                        unitTest.SetHelpTextString(HtmlFormattedText.TXT_ELUTION_DELTA_UNIT_HELP +
                                                   HtmlFormattedText.TXT_REPLICATE_USED_RANGE);
                    }
                    else
                    {
                        unitTest.SetHelpTextString(HtmlFormattedText.TXT_ELUTION_DELTA_UNIT_HELP);
                    }
                    unitTest.SetSetMethodString("setElutionTimeDeltaUnit", integration);
                    elutionTimeDeltaNode.Items.Add(unitTest);
                }

                // The elution profile correlation threshold has a lower limit of 0 and no upper
                // limit.
                var stdErrorThresholdTest = new PurifierTreeViewItem(integration.getElutionProfileCorrelationThreshold().ToDouble(0), !isreadonly, Purifier.IDH_STD_ERR_THRESHOLD, typeof(double), 0, null);
                stdErrorThresholdTest.SetHelpTextString(HtmlFormattedText.TXT_STD_ERR_THRESHOLD_HELP);
                stdErrorThresholdTest.SetSetMethodString("setElutionProfileCorrelationThreshold", integration);
                list.Add(stdErrorThresholdTest);

                // Matched rho is limited to 0 through 1.
                var matchedThresholdTest = new PurifierTreeViewItem(integration.getMatchedRho().ToDouble(0), !isreadonly, Purifier.IDH_CORRELATION_THRESHOLD, typeof(double), 0, 1);
                matchedThresholdTest.SetHelpTextString(HtmlFormattedText.TXT_CORRELATION_THRESHOLD_HELP);
                matchedThresholdTest.SetSetMethodString("setMatchedRho", integration);
                list.Add(matchedThresholdTest);

                // The XIC threshold, charge-state threshold, XIC maximum width and XIC smoothing
                // nodes pass false instead of !isreadonly. They are therefore shown read-only even
                // in an editable tree, although each still records its setter.
                var XICThresholdTest = new PurifierTreeViewItem(integration.getXicThreshold().ToDouble(0), false, Purifier.IDH_XIC_THRESHOLD, typeof(double), 0, 1);
                XICThresholdTest.SetHelpTextString(HtmlFormattedText.TXT_XIC_THRESHOLD_HELP);
                XICThresholdTest.SetSetMethodString("setXicThreshold", integration);
                list.Add(XICThresholdTest);

                // The all-charge-states flag follows isreadonly, while its threshold node below
                // stays read-only.
                var allChargesTest = new PurifierTreeViewItem(integration.isAllChargeStates(), !isreadonly, Purifier.IDH_ALL_CHARGE_STATES);
                allChargesTest.SetHelpTextString(HtmlFormattedText.TXT_ALL_CHARGE_STATES_HELP);
                allChargesTest.SetSetMethodString("setAllChargeStates", integration);
                list.Add(allChargesTest);
                var allChargesThresholdTest = new PurifierTreeViewItem(integration.getAllChargeStatesThreshold().ToDouble(0), false, Purifier.IDH_ALL_CHARGE_STATES_THRESHOLD, typeof(double), 0, 1);
                allChargesThresholdTest.SetHelpTextString(HtmlFormattedText.TXT_ALL_CHARGE_STATES_THRESHOLD_HELP);
                allChargesThresholdTest.SetSetMethodString("setAllChargeStatesThreshold", integration);
                list.Add(allChargesThresholdTest);

                var maxXICTest = new PurifierTreeViewItem(integration.getXicMaxWidth(), false, Purifier.IDH_MAX_XIC_WIDTH, typeof(int), 0, null);
                maxXICTest.SetHelpTextString(HtmlFormattedText.TXT_XIC_MAX_WIDTH_HELP);
                maxXICTest.SetSetMethodString("setXicMaxWidth", integration);
                list.Add(maxXICTest);

                var smootheTest = new PurifierTreeViewItem(integration.getXicSmoothing(), false, Purifier.IDH_XIC_SMOOTHING, typeof(int), 0, null);
                smootheTest.SetHelpTextString(HtmlFormattedText.TXT_XIC_SMOOTHING_HELP);
                smootheTest.SetSetMethodString("setXicSmoothing", integration);
                list.Add(smootheTest);
            }

            return list;
        }

        /// <summary>
        /// Builds one report ratio: an editable name node with numerator and denominator children,
        /// numerators first. The EmptyStringCheck and UniqueRatioNameCheck validators are attached
        /// only when the node reports IsDefinableValueNode.
        /// </summary>
        public static PurifierTreeViewItem ToPurifierTreeViewItems(this ms_quant_ratio ratio, ms_quant_method method, bool isreadonly)
        {
            var ratioTest = new PurifierTreeViewItem(ratio.getName(), !isreadonly, Purifier.IDH_REPORT_RATIO, typeof(string));
            ratioTest.SetHelpTextString(HtmlFormattedText.TXT_REPORT_RATIO_HELP);
            ratioTest.SetSetMethodString("setName", ratio);
            ratioTest.SetQuantTreeNodeActions(new[] { QuantitationMethodTree.ItemActions_e.AddNumerator, QuantitationMethodTree.ItemActions_e.AddDenominator, QuantitationMethodTree.ItemActions_e.Delete });
            if (ratioTest.IsDefinableValueNode)
            {
                ratioTest.IsItemValueValidHandler += QuantitationMethodDlg.EmptyStringCheck;
                ratioTest.IsItemValueValidHandler += QuantitationMethodDlg.UniqueRatioNameCheck;
            }
            for (int iNum = 0; iNum < ratio.getNumberOfNumerators(); iNum++)
            {
                var numerator = ToPurifierTreeViewItems(ratio.getNumeratorByNumber(iNum), method, isreadonly, true);
                ratioTest.Items.Add(numerator);
            }
            for (int iNum = 0; iNum < ratio.getNumberOfDenominators(); iNum++)
            {
                // Denominators go through the numerator overload with isnumerator set to false,
                // which switches the label, the help text and the add action.
                var denominator = ToPurifierTreeViewItems(ratio.getDenominatorByNumber(iNum), method, isreadonly, false);
                ratioTest.Items.Add(denominator);
            }
            return ratioTest;
        }

        /// <summary>
        /// Builds a numerator or denominator node. The choices are the method's component names,
        /// with the stored name preselected, and a coefficient child is appended. isnumerator
        /// selects the label, the help text, and whether AddNumerator or AddDenominator is offered
        /// alongside Delete.
        /// </summary>
        public static PurifierTreeViewItem ToPurifierTreeViewItems(this ms_quant_numerator numerator, ms_quant_method method, bool isreadonly, bool isnumerator)
        {
            var test = new PurifierTreeViewItem(method.GetComponentNames(), numerator.getName(), !isreadonly, isnumerator ? Purifier.TXT_NUMERATOR : Purifier.TXT_DENOMINATOR);
            test.SetHelpTextString(isnumerator ? HtmlFormattedText.TXT_RATIO_NUMERATOR_HELP : HtmlFormattedText.TXT_RATIO_DENOMINATOR_HELP);
            test.SetSetMethodString("setName", numerator);
            if (isnumerator)
            {
                test.SetQuantTreeNodeActions(new[] { QuantitationMethodTree.ItemActions_e.AddNumerator, QuantitationMethodTree.ItemActions_e.Delete });
            }
            else
            {
                test.SetQuantTreeNodeActions(new[] { QuantitationMethodTree.ItemActions_e.AddDenominator, QuantitationMethodTree.ItemActions_e.Delete });
            }

            var coeff = new PurifierTreeViewItem(numerator.getCoefficient().ToDouble(0), !isreadonly, Purifier.TXT_COEFFICIENT, typeof(double), null, null);
            coeff.SetHelpTextString(HtmlFormattedText.TXT_RATIO_COEFFICIENT_HELP);
            coeff.SetSetMethodString("setCoefficient", numerator);
            test.Items.Add(coeff);
            return test;
        }

        /// <summary>
        /// Builds a read-only component node carrying the component name. Children are added in
        /// this order, each only when present: m/z values, modification groups, a satellite group,
        /// isotopes, then corrections. File indexes are listed only when none of these produced a
        /// child.
        /// </summary>
        public static PurifierTreeViewItem ToPurifierTreeViewItems(this ms_quant_component component, bool isreadonly)
        {
            var componentTest = new PurifierTreeViewItem(false, false, null, Purifier.IDH_COMPONENT, component.getName());
            componentTest.SetHelpTextString(HtmlFormattedText.TXT_COMPONENT_HELP);
            componentTest.SetSetMethodString("setName", component);
            if (component.getMoverz() != null)
            {
                componentTest.Items.Add(component.getMoverz().ToPurifierTreeViewItems());
            }

            if (component.getNumberOfModificationGroups() > 0)
            {
                for (int i = 0; i < component.getNumberOfModificationGroups(); i++)
                {
                    componentTest.Items.Add(component.getModificationGroupByNumber(i).ToPurifierTreeViewItems(isreadonly));
                }
            }

            if (component.getSatellite() != null)
            {
                ms_quant_satellite s = component.getSatellite();
                var satelliteNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_SATELLITE_GROUP);
                satelliteNode.SetHelpTextString(HtmlFormattedText.TXT_SATELLITE_GROUP_HELP);
                componentTest.Items.Add(satelliteNode);
                // Satellite modifications pass true for isreadonly, so they stay read-only
                // whatever the caller asked for.
                satelliteNode.Items.Add(s.getModifications().ToPurifierTreeViewItems(true));
            }

            if (component.getNumberOfIsotopes() > 0)
            {
                var isotopeNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_ISOTOPES);
                isotopeNode.SetHelpTextString(HtmlFormattedText.TXT_ISOTOPES_HELP);
                componentTest.Items.Add(isotopeNode);
                for (int i = 0; i < component.getNumberOfIsotopes(); i++)
                {
                    isotopeNode.Items.Add(component.getIsotope(i).ToPurifierTreeViewItems());
                }
            }

            if (component.getNumberOfCorrections() > 0)
            {
                var isotopeCorrectionNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_CORRECTIONS);
                isotopeCorrectionNode.SetHelpTextString(HtmlFormattedText.TXT_CORRECTIONS_HELP);
                componentTest.Items.Add(isotopeCorrectionNode);
                for (int i = 0; i < component.getNumberOfCorrections(); i++)
                {
                    // Each correction node is a child of this corrections group, and its editable
                    // value node sits one level lower. validateIsotopeCorrection depends on this
                    // when it walks up two parents.
                    isotopeCorrectionNode.Items.Add(component.getCorrection(i).ToPurifierTreeViewItems(isreadonly));
                }
            }

            // When a component has no other children, each file index becomes a read-only node,
            // and an index with a fraction gets a fraction child. For example, content 3 with
            // fraction 2 gives an index node with value 3 and a child with value 2, while content
            // 4 without a fraction gives a leaf.
            if (componentTest.Items.Count == 0)
            {
                for (int i = 0; i < component.getNumberOfFileIndexes(); i++)
                {
                    var index = component.getFileIndex(i);
                    if (index.haveFraction())
                    {
                        var indexNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_FILE_INDEX, index.getContent() + "");
                        indexNode.SetHelpTextString(HtmlFormattedText.TXT_FILE_INDEX_HELP);
                        componentTest.Items.Add(indexNode);
                        var fractionNode = new PurifierTreeViewItem(false, false, null, Purifier.TXT_FRACTION, index.getFraction() + "");
                        fractionNode.SetHelpTextString(HtmlFormattedText.TXT_FILE_INDEX_HELP);
                        indexNode.Items.Add(fractionNode);
                    }
                    else
                    {
                        var indexNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_FILE_INDEX, index.getContent() + "");
                        indexNode.SetHelpTextString(HtmlFormattedText.TXT_FILE_INDEX_HELP);
                        componentTest.Items.Add(indexNode);
                    }
                }
            }

            return componentTest;
        }

        /// <summary>
        /// Shows m/z as a read-only header whose value joins the monoisotopic and average values
        /// with a semicolon. For example, 100.1 and 100.2 give 100.1;100.2, and each value is
        /// repeated in its own child.
        /// </summary>
        public static PurifierTreeViewItem ToPurifierTreeViewItems(this ms_quant_moverz moverz)
        {
            var moverzTest = new PurifierTreeViewItem(false, false, null, Purifier.TXT_MOVERZ, string.Join(";", moverz.getMonoisotopic(), moverz.getAverage()));
            moverzTest.SetHelpTextString(HtmlFormattedText.TXT_REPORTER_MOVERZ_HELP);
            var monoTest = new PurifierTreeViewItem(false, false, null, Purifier.IDH_MONOISOTOPIC, moverz.getMonoisotopic());
            monoTest.SetHelpTextString(HtmlFormattedText.TXT_REPORTER_MONO_HELP);
            moverzTest.Items.Add(monoTest);

            var avgTest = new PurifierTreeViewItem(false, false, null, Purifier.IDH_AVERAGE, moverz.getAverage());
            avgTest.SetHelpTextString(HtmlFormattedText.TXT_REPORTER_AVG_HELP);
            moverzTest.Items.Add(avgTest);
            return moverzTest;
        }
        /// <summary>
        /// Builds a correction node whose value text summarises its parts. Type, element and shift
        /// become read-only children when present. With an element, the content is an editable
        /// percentage from 0 to 100, checked by validateIsotopeCorrection; with only a shift, the
        /// content is read-only. For example, type T, element C and content 1.5 give the header T C
        /// (1.5%); the shift never appears in the header.
        /// </summary>
        public static PurifierTreeViewItem ToPurifierTreeViewItems(this ms_quant_correction correction, bool isreadonly)
        {
            var parameters = new List<PurifierTreeViewItem>();
            var header = new StringBuilder();
            if (correction.haveType())
            {
                var typeNode = new PurifierTreeViewItem(false, false, null, Purifier.TXT_TYPE, correction.getType());
                typeNode.SetHelpTextString(HtmlFormattedText.TXT_CORRECTION_TYPE_HELP);
                parameters.Add(typeNode);
                header.Append(correction.getType());
            }

            if (correction.haveElement())
            {
                var typeNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_ELEMENT, correction.getElement());
                typeNode.SetHelpTextString(HtmlFormattedText.TXT_CORRECTION_ELEMENT_HELP);
                parameters.Add(typeNode);
                // The separator is a space only when something was already appended, so an element
                // without a type starts the header with no leading space.
                header.AppendFormat("{0}{1}", header.Length > 0 ? " " : "", correction.getElement());
            }

            if (correction.haveShift())
            {
                var typeNode = new PurifierTreeViewItem(false, false, null, Purifier.TXT_SHIFT, correction.getShift() + "");
                typeNode.SetHelpTextString(HtmlFormattedText.TXT_CORRECTION_SHIFT_HELP);
                parameters.Add(typeNode);
            }

            // The element test is repeated here to choose the content node; when both element and
            // shift are present, the element case wins.
            if (correction.haveElement())
            {
                var valueNode = new PurifierTreeViewItem(correction.getContent(), !isreadonly, Purifier.IDS_VALUE, typeof(double), 0, 100);
                valueNode.SetSetMethodString("setContent", correction);
                parameters.Add(valueNode);
                // The validator runs on edits to this value and may rewrite the values of sibling
                // corrections that share the same pure element.
                valueNode.IsItemValueValidHandler+=validateIsotopeCorrection;
                header.AppendFormat("{0}({1}%)", header.Length > 0 ? " " : "", correction.getContent());
            }
            else if (correction.haveShift())
            {
                parameters.Add(new PurifierTreeViewItem(false, false, null, Purifier.IDS_VALUE, correction.getContent()));
            }

            // The type, element and shift children are appended in the order they were collected,
            // ahead of the content node.
            var correctionNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_CORRECTION, header.ToString());
            foreach (var prop in parameters)
            {
                correctionNode.Items.Add(prop);
            }
            return correctionNode;
        }

        /// <summary>
        /// Checks that the correction percentages for one pure element add up to 100. The group
        /// node is found two parents up. The method then sums TextBoxValue over every descendant
        /// whose SourceObject is an ms_quant_correction with the same GetPureElement, this item
        /// included. A sum of exactly 100 passes. Without an old value it only warns (too high or
        /// too low) and rejects. With an old value it moves the difference onto this item or onto
        /// the first other match, depending on whether the value rose.
        /// </summary>
        private static bool validateIsotopeCorrection(PurifierTreeViewItem item, object value, object oldValue = null)
        {
            // A null value counts as 0. valueNumber is the base for any adjustment written back to
            // this item.
            var valueNumber = value == null ? 0 : value.ToString().ToDouble(0);
            var isValueIncreaded = false;
            // isValueIncreaded stays false unless both values are present and the new one is
            // strictly larger, so an unchanged value takes the decrease branches below.
            if (oldValue != null && value != null)//value null when RBM
            {
                double valueNumberOldValue = oldValue.ToString().ToDouble(0);
                isValueIncreaded = valueNumber>valueNumberOldValue;
            }

            // Two levels above the value node is the corrections group built by the component
            // builder, so the search below covers every correction of that component.
            var root = (item.Parent as PurifierTreeViewItem).Parent as PurifierTreeViewItem;
            var theCorrection = item.GetDynamicFieldValue<ms_quant_correction>(QuantitationMethodTree.ItemDynamicFields_e.SourceObject.GetFieldName());

            var sum = value == null ? 0 : Double.Parse(value.ToString());
            // Only nodes carrying a SourceObject field whose runtime type is exactly
            // ms_quant_correction are kept, and those are then grouped by GetPureElement.
            var otherItems = root.AsDepthFirst().OfType<PurifierTreeViewItem>()
                .Where(n => n.IsDynamicFieldPresent(QuantitationMethodTree.ItemDynamicFields_e.SourceObject.GetFieldName()))
                .Where(n => n.GetDynamicFieldValue<object>(QuantitationMethodTree.ItemDynamicFields_e.SourceObject.GetFieldName()).GetType() == typeof(ms_quant_correction))
                .Where(n => n.GetDynamicFieldValue<ms_quant_correction>(QuantitationMethodTree.ItemDynamicFields_e.SourceObject.GetFieldName()).GetPureElement() == theCorrection.GetPureElement())
                .Select(n => n as PurifierTreeViewItem)
            .ToList();

            sum = otherItems.Select(n => n.TextBoxValue.ToString().ToDouble(0)).Sum();

            if (sum == 100)
            {
                return true;
            }

            // With no old value there is no edit to balance against, so the user is warned with
            // the element name and the value is rejected.
            if (oldValue == null)
            {
                if (sum > 100)
                {
                    GUIUtils.DisplayWarningMessage(string.Format(ErrorMessagesGUI.ERR_TOTAL_CORRECTION_HIGH, theCorrection.GetPureElement()), true);
                }
                else
                {
                    GUIUtils.DisplayWarningMessage(string.Format(ErrorMessagesGUI.ERR_TOTAL_CORRECTION_LOW, theCorrection.GetPureElement()), true);
                }
                return false;
            }

            // Under 100, diff = 100 - sum. A rise adds diff to this item; otherwise diff goes to
            // the first other matching node, and nothing changes if there is none. For example, if
            // the nodes read 30 and 60 after this item was lowered from 40, the sum is 90 and the
            // other node goes from 60 to 70.
            if (sum < 100)
            {
                //in this case we need update others correction
                double diff = 100 - sum;
                if (isValueIncreaded)
                {
                    valueNumber += diff;
                    item.TextBoxValue = valueNumber.ToString();
                }
                else
                {
                    var itemForChange = otherItems.Where(n => n != item).FirstOrDefault();
                    if (itemForChange != null)
                    {
                        var otherItemNumber = itemForChange.TextBoxValue.ToString().ToDouble(0);
                        otherItemNumber += diff;
                        itemForChange.TextBoxValue = otherItemNumber.ToString();
                    }
                }
            }
            else if (sum > 100)
            {

                // Over 100, diff = sum - 100. A rise takes diff from the first other matching
                // node, or from this item when it is the only one; a fall takes diff from this
                // item. For example, if the nodes read 70 and 40 after this item was raised, the
                // sum is 110 and the other node drops to 30.
                var diff = sum - 100;
                if (isValueIncreaded)
                {
                    var itemForChange = otherItems.Where(n => n != item).FirstOrDefault();
                    if (itemForChange != null)
                    {
                        var otherItemNumber = itemForChange.TextBoxValue.ToString().ToDouble(0);
                        otherItemNumber -= diff;
                        itemForChange.TextBoxValue = otherItemNumber.ToString();
                    }
                    else
                    {
                        valueNumber -= diff;
                        item.TextBoxValue = valueNumber.ToString();
                    }

                }
                else
                {
                    valueNumber -= diff;
                    item.TextBoxValue = valueNumber.ToString();
                }
            }
            // The result reflects the sum measured before any adjustment. A call that rebalanced
            // the values still returns false, and only a sum of exactly 100 on entry returns true.
            if (sum > 100)
            {
                return false;
            }
            else if (sum < 100)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds an isotope node whose value reads old-&gt;new from the non-blank parts; for
        /// example, old A and new B give A-&gt;B. A blank new value leaves a trailing arrow, and a
        /// blank old value shows the new value alone.
        /// </summary>
        public static PurifierTreeViewItem ToPurifierTreeViewItems(this ms_quant_isotope isotope)
        {
            var parameters = new List<PurifierTreeViewItem>();
            var header = new StringBuilder();
            if (!isotope.getOld().IsNullOrWhiteSpace())
            {
                var oldNode = new PurifierTreeViewItem(false, false, null, Purifier.TXT_OLD, isotope.getOld());
                oldNode.SetHelpTextString(HtmlFormattedText.TXT_OLD_HELP);
                parameters.Add(oldNode);
                header.AppendFormat("{0}->", isotope.getOld());
            }

            if (!isotope.getNew().IsNullOrWhiteSpace())
            {
                var typeNode = new PurifierTreeViewItem(false, false, null, Purifier.TXT_NEW, isotope.getNew());
                typeNode.SetHelpTextString(HtmlFormattedText.TXT_NEW_HELP);
                parameters.Add(typeNode);
                header.Append(isotope.getNew());
            }

            var correctionNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_ISOTOPE, header.ToString());
            foreach (var prop in parameters)
            {
                correctionNode.Items.Add(prop);
            }
            return correctionNode;
        }

        /// <summary>
        /// Builds the protocol group. Parameters come from the first non-null protocol kind,
        /// checked in the order average, multiplex, precursor, replicate, reporter. Replicate
        /// contributes no parameters, and multiplex is always read-only. One of the five kinds is
        /// expected to be present, because nodes is used unconditionally afterwards.
        /// </summary>
        public static PurifierTreeViewItem ToPurifierTreeViewItems(this ms_quant_protocol protocol, bool isreadonly)
        {
            var protocolNode = new PurifierTreeViewItem(Purifier.IDH_PROTOCOL, true);
            protocolNode.SetHelpTextString(HtmlFormattedText.TXT_PROTOCOL_HELP);
            List<PurifierTreeViewItem> nodes = null;

            if (protocol.getAverage() != null)
            {
                nodes = protocol.getAverage().ToPurifierTreeViewItems(isreadonly);
            }
            else if (protocol.getMultiplex() != null)
            {
                nodes = protocol.getMultiplex().ToPurifierTreeViewItems(true);
            }
            else if (protocol.getPrecursor() != null)
            {
                nodes = protocol.getPrecursor().ToPurifierTreeViewItems(isreadonly);
            }
            else if (protocol.getReplicate() != null)
            {
                nodes = new List<PurifierTreeViewItem>();
            }
            else if (protocol.getReporter() != null)
            {
                nodes = protocol.getReporter().ToPurifierTreeViewItems(isreadonly);
            }
            // The protocol type string is the value of this read-only node, and it is inserted at
            // index 0 so it heads the group.
            var protocolTest = new PurifierTreeViewItem(false, false, null, Purifier.IDH_PROTOCOL, protocol.getType());
            protocolTest.SetHelpTextString(HtmlFormattedText.TXT_PROTOCOL_HELP);
            nodes.Insert(0, protocolTest);

            foreach (var node in nodes)
            {
                protocolNode.Items.Add(node);
            }

            return protocolNode;
        }

        /// <summary>
        /// The reporter tolerance value and its unit are each added only when the model has them,
        /// so the list can be empty.
        /// </summary>
        public static List<PurifierTreeViewItem> ToPurifierTreeViewItems(this ms_quant_reporter reporter, bool isreadonly)
        {
            var parameters = new List<PurifierTreeViewItem>();
            if (reporter.haveReporterTol())
            {
                var tolerance = new PurifierTreeViewItem(reporter.getReporterTol().ToDouble(0), !isreadonly, Purifier.IDH_REPORTER_TOL, typeof(double));
                tolerance.SetHelpTextString(HtmlFormattedText.TXT_REPORTER_TOL_HELP);
                tolerance.SetSetMethodString("setReporterTol", reporter);
                parameters.Add(tolerance);
            }

            if (reporter.haveReporterTolUnit())
            {
                // The unit choices are the display strings of the tolerance enum, and the stored
                // unit string is the selection.
                var toleranceUnit = new PurifierTreeViewItem(EnumExtensions.GetEnumerator<quasanix.purifier_api.Rover.Tolerance.TOLERANCE>(quasanix.purifier_api.Rover.Tolerance.TOLERANCE.Infinite).Select(e => e.ToDisplayString()), reporter.getReporterTolUnit(), !isreadonly, Purifier.IDH_REPORTER_TOL_UNIT);
                toleranceUnit.SetHelpTextString(HtmlFormattedText.TXT_REPORTER_TOL_UNIT_HELP);
                toleranceUnit.SetSetMethodString("setReporterTolUnit", reporter);
                parameters.Add(toleranceUnit);
            }
            return parameters;
        }

        public static List<PurifierTreeViewItem> ToPurifierTreeViewItems(this ms_quant_precursor precursor, bool isreadonly)
        {
            var parameters = new List<PurifierTreeViewItem>();
            var modificationMassTest = new PurifierTreeViewItem(precursor.isAllowMassTimeMatch(), !isreadonly, Purifier.IDH_ALLOW_MASS_TIME_MATCH);
            modificationMassTest.SetHelpTextString(HtmlFormattedText.TXT_ALLOW_MASS_TIME_MATCH_HELP);
            modificationMassTest.SetSetMethodString("setAllowMassTimeMatch", precursor);
            parameters.Add(modificationMassTest);
            return parameters;
        }

        /// <summary>
        /// Builds the multiplex settings. The ion series node is read-only and joins all series
        /// with single spaces; series x and y, for example, show as x y. Minimum ion pairs is an
        /// integer with a lower limit of 1.
        /// </summary>
        public static List<PurifierTreeViewItem> ToPurifierTreeViewItems(this ms_quant_multiplex multiplex, bool isreadonly)
        {
            var parameters = new List<PurifierTreeViewItem>();
            var excludeInternalLabels = new PurifierTreeViewItem(multiplex.isExcludeInternalLabel(), !isreadonly, Purifier.IDH_EXCLUDE_INTERNAL_LABEL);
            excludeInternalLabels.SetHelpTextString(HtmlFormattedText.TXT_EXLD_INTERNAL_LBL_HELP);
            excludeInternalLabels.SetSetMethodString("setExcludeInternalLabel", multiplex);
            parameters.Add(excludeInternalLabels);

            var excludeIsobaric = new PurifierTreeViewItem(multiplex.isExcludeIsobaricFragments(), !isreadonly, Purifier.IDH_EXCLUDE_ISOBARIC);
            excludeIsobaric.SetHelpTextString(HtmlFormattedText.TXT_EXCLD_ISOBARIC_HELP);
            excludeIsobaric.SetSetMethodString("setExcludeIsobaricFragments", multiplex);
            parameters.Add(excludeIsobaric);

            var yThresh = new PurifierTreeViewItem(multiplex.getIonIntensityThreshold().ToDouble(0), !isreadonly, Purifier.IDH_ION_INTENSITY_THRESHOLD, typeof(double));
            yThresh.SetHelpTextString(HtmlFormattedText.TXT_ION_INTENSITY_THRESHOLD_HELP);
            yThresh.SetSetMethodString("setIonIntensityThreshold", multiplex);
            parameters.Add(yThresh);

            var series = new StringBuilder();
            for (int i = 0; i < multiplex.getNumberOfIonSeries(); i++)
            {
                if (i > 0)
                {
                    series.Append(" ");
                }
                series.Append(multiplex.getIonSeries(i));
            }
            var ionSeries = new PurifierTreeViewItem(series.ToString(), false, Purifier.IDH_ION_SERIES, typeof(string));
            ionSeries.SetHelpTextString(HtmlFormattedText.TXT_ION_SERIES_HELP);
            parameters.Add(ionSeries);

            var minIonTest = new PurifierTreeViewItem(multiplex.getMinIonPairs(), !isreadonly, Purifier.IDH_MIN_ION_PAIRS, typeof(int), 1);
            minIonTest.SetHelpTextString(HtmlFormattedText.TXT_MIN_ION_PAIRS_HELP);
            minIonTest.SetSetMethodString("setMinIonPairs", multiplex);
            parameters.Add(minIonTest);
            return parameters;
        }

        /// <summary>
        /// Average protocol settings: peptide count (an integer with a lower limit of 1), the
        /// selection method, the reference accession and database as free strings, and the
        /// reference amount as a double with no limits.
        /// </summary>
        public static List<PurifierTreeViewItem> ToPurifierTreeViewItems(this ms_quant_average average, bool isreadonly)
        {
            var parameters = new List<PurifierTreeViewItem>();
            var pepNumber = new PurifierTreeViewItem(average.getNumPeptides(), !isreadonly, Purifier.IDH_NUMBER_OF_PEPTIDES, typeof(int), 1);
            pepNumber.SetHelpTextString(HtmlFormattedText.TXT_NUM_PEPTIDES_AVERAGE_HELP);
            pepNumber.SetSetMethodString("setNumPeptides", average);
            parameters.Add(pepNumber);

            var selection = new PurifierTreeViewItem(EnumExtensions.GetEnumerator<PeptideSelectionMethod_e>(PeptideSelectionMethod_e.Unknown), average.GetPeptideSelection(), !isreadonly, Purifier.IDH_SELECTION);
            selection.SetHelpTextString(HtmlFormattedText.TXT_PEPTIDE_SELECTION_HELP);
            selection.SetSetMethodString("setSelection", average);
            parameters.Add(selection);
            var reference = new PurifierTreeViewItem(average.getReferenceAccession(), !isreadonly, Purifier.IDH_REFERENCE_ACCESSION, typeof(string));
            reference.SetHelpTextString(HtmlFormattedText.TXT_REF_ACCESSION_HELP);
            reference.SetSetMethodString("setReferenceAccession", average);
            parameters.Add(reference);
            var refdb = new PurifierTreeViewItem(average.getReferenceDatabase(), !isreadonly, Purifier.IDH_REFERENCE_DATABASE, typeof(string));
            refdb.SetHelpTextString(HtmlFormattedText.TXT_REF_DATABASE_HELP);
            refdb.SetSetMethodString("setReferenceDatabase", average);
            parameters.Add(refdb);
            var reft = new PurifierTreeViewItem(average.getReferenceAmount().ToDouble(0), !isreadonly, Purifier.IDH_REFERENCE_AMOUNT, typeof(double));
            reft.SetHelpTextString(HtmlFormattedText.TXT_REF_AMOUNT_HELP);
            reft.SetSetMethodString("setReferenceAmount", average);
            parameters.Add(reft);
            return parameters;
        }

        /// <summary>
        /// Used to convert modifications groups for quantitation method
        /// </summary>
        public static PurifierTreeViewItem ModificationGroupsToPurifierTreeViewItems(this ms_quant_method method)
        {
            // Each group is built with the modgroup builder's default isreadonly of true, so all
            // groups are read-only. A null method, or one without groups, yields the group node
            // alone. Help text is stored with SetDynamicFieldValue under the HelpText field name.
            var modificationGroups = new PurifierTreeViewItem(false, false, null, Purifier.IDH_MODIFICATION_GROUPS);
            modificationGroups.SetDynamicFieldValue(QuantitationMethodTree.ItemDynamicFields_e.HelpText.GetFieldName(), HtmlFormattedText.TXT_MOD_GROUPS_HELP);
            if (method != null && method.getNumberOfModificationGroups() > 0)
            {
                for (int iModGroup = 0; iModGroup < method.getNumberOfModificationGroups(); iModGroup++)
                {
                    ms_quant_modgroup modGroup = method.getModificationGroupByNumber(iModGroup);

                    modificationGroups.Items.Add(ToPurifierTreeViewItems(modGroup));
                }

            }

            return modificationGroups;
        }

        /// <summary>
        /// Builds a modification group: read-only name and mode, a required flag editable only when
        /// isreadonly is false, a list of modification file names, one node per unmodified entry
        /// with site and position children, and local definitions when present.
        /// </summary>
        public static PurifierTreeViewItem ToPurifierTreeViewItems(this ms_quant_modgroup modgroup, bool isreadonly = true)
        {
            var modifierGroup = new PurifierTreeViewItem(false, false, null, Purifier.IDH_MODIFICATION_GROUP, modgroup.getName());
            modifierGroup.SetDynamicFieldValue(QuantitationMethodTree.ItemDynamicFields_e.HelpText.GetFieldName(), HtmlFormattedText.TXT_MOD_GROUP_HELP);

            var mode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_MODE, modgroup.getMode());
            mode.SetDynamicFieldValue(QuantitationMethodTree.ItemDynamicFields_e.HelpText.GetFieldName(), HtmlFormattedText.TXT_MOD_GROUP_MODE_HELP);
            modifierGroup.Items.Add(mode);

            var required = new PurifierTreeViewItem(modgroup.isRequired(), !isreadonly, Purifier.IDH_REQUIRED);
            required.SetHelpTextString(HtmlFormattedText.TXT_MOD_GROUP_REQUIRED_HELP);
            required.SetSetMethodString("setRequired", modgroup);
            modifierGroup.Items.Add(required);

            var modificationsNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_MODIFICATIONS);
            modifierGroup.Items.Add(modificationsNode);

            // The modifications group is added even when there are no mod files, in which case it
            // stays empty.
            for (int iMod = 0; iMod < modgroup.getNumberOfModFiles(); iMod++)
            {
                string modFile = modgroup.getModFile(iMod);

                var modificationNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_MODIFICATION, modFile);
                modificationNode.SetHelpTextString(HtmlFormattedText.TXT_MOD_GROUP_MOD_HELP);
                modificationsNode.Items.Add(modificationNode);
            }

            // Each unmodified entry gets its own node, holding the same site and position children
            // that specificities use.
            if (modgroup.getNumberOfUnmodified() > 0)
            {
                for (int iUnmod = 0; iUnmod < modgroup.getNumberOfUnmodified(); iUnmod++)
                {
                    var unmodified = new PurifierTreeViewItem(false, false, null, Purifier.IDH_UNMODIFIED);
                    unmodified.SetHelpTextString(HtmlFormattedText.TXT_UNMODIFIED_HELP);
                    modifierGroup.Items.Add(unmodified);

                    unmodified.Items.Add(toSiteNode(modgroup.getUnmodified(iUnmod).getSite()));

                    var positionNode = toPositionNode(modgroup.getUnmodified(iUnmod).getPosition());
                    unmodified.Items.Add(positionNode);
                }
            }

            if (modgroup.getNumberOfLocalDefinitions() > 0)
            {
                var localDefNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_LOCAL_DEFINITIONS);
                modifierGroup.Items.Add(localDefNode);

                for (int iDef = 0; iDef < modgroup.getNumberOfLocalDefinitions(); iDef++)
                {
                    localDefNode.Items.Add(ToPurifierTreeViewItem(modgroup.getLocalDefinition(iDef)));
                }
            }

            return modifierGroup;
        }

        /// <summary>
        /// Builds a local definition from its title. It gets an optional delta composition, a
        /// specificities group that is always added, and one ignore-mass node per ignore, each
        /// holding that ignore's composition.
        /// </summary>
        public static PurifierTreeViewItem ToPurifierTreeViewItem(this ms_quant_localdef moddef)
        {
            var defNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_LOCAL_DEFINITION, moddef.getTitle());
            defNode.SetDynamicFieldValue(QuantitationMethodTree.ItemDynamicFields_e.HelpText.GetFieldName(), HtmlFormattedText.TXT_LOCALDEF_HELP);

            if (moddef.getDelta() != null)
            {
                defNode.Items.Add(moddef.getDelta().ToPurifierTreeViewItem());
            }

            var specificitiesNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_SPECIFICITIES);
            defNode.Items.Add(specificitiesNode);

            for (int iSpec = 0; iSpec < moddef.getNumberOfSpecificities(); iSpec++)
            {
                ms_quant_specificity spec = moddef.getSpecificity(iSpec);
                specificitiesNode.Items.Add(spec.ToPurifierTreeView());
            }

            if (moddef.getNumberOfIgnores() > 0)
            {
                for (int iIgnore = 0; iIgnore < moddef.getNumberOfIgnores(); iIgnore++)
                {

                    var ignoreMassNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_IGNORE_MASS);
                    ignoreMassNode.SetHelpTextString(HtmlFormattedText.TXT_IGNORE_MASS_HELP);
                    defNode.Items.Add(ignoreMassNode);

                    ignoreMassNode.Items.Add(moddef.getIgnore(iIgnore).ToPurifierTreeViewItem());
                }
            }

            return defNode;
        }

        /// <summary>
        /// Each specificity lists its site and position, then one node per neutral loss and one per
        /// peptide neutral loss. Both kinds share the same label and help text, and both are
        /// converted by casting to ms_quant_composition.
        /// </summary>
        public static PurifierTreeViewItem ToPurifierTreeView(this ms_quant_specificity specificity)
        {
            var specNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_SPECIFICITY);
            specNode.SetHelpTextString(HtmlFormattedText.TXT_SPECIFICITY_HELP);
            specNode.Items.Add(toSiteNode(specificity.getSite()));
            specNode.Items.Add(toPositionNode(specificity.getPosition()));

            if (specificity.getNumberOfNeutralLosses() > 0)
            {
                for (int iLoss = 0; iLoss < specificity.getNumberOfNeutralLosses(); iLoss++)
                {
                    var neutralLossNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_NEUTRAL_LOSS);
                    neutralLossNode.SetHelpTextString(HtmlFormattedText.TXT_NEUTRALLOSS_HELP);
                    specNode.Items.Add(neutralLossNode);

                    var nl = specificity.getNeutralLoss(iLoss);
                    neutralLossNode.Items.Add(((ms_quant_composition)nl).ToPurifierTreeViewItem());
                }
            }

            if (specificity.getNumberOfPepNeutralLosses() > 0)
            {
                for (int iLoss = 0; iLoss < specificity.getNumberOfPepNeutralLosses(); iLoss++)
                {
                    var neutralLossNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_NEUTRAL_LOSS);
                    neutralLossNode.SetHelpTextString(HtmlFormattedText.TXT_NEUTRALLOSS_HELP);
                    specNode.Items.Add(neutralLossNode);

                    neutralLossNode.Items.Add(((ms_quant_composition)specificity.getPepNeutralLoss(iLoss)).ToPurifierTreeViewItem());
                }
            }

            return specNode;
        }

        /// <summary>
        /// Shared by unmodified entries and specificities, so positions render with the same label
        /// and help text in both places.
        /// </summary>
        private static PurifierTreeViewItem toPositionNode(string position)
        {
            var positionNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_POSITION, position);
            positionNode.SetHelpTextString(HtmlFormattedText.TXT_POSITION_HELP);
            return positionNode;
        }

        private static PurifierTreeViewItem toSiteNode(string site)
        {
            var node = new PurifierTreeViewItem(false, false, null, Purifier.IDH_SITE, site);
            node.SetHelpTextString(HtmlFormattedText.TXT_SITE_HELP);
            return node;
        }

        /// <summary>
        /// Lists each element of a composition as a child; an empty composition yields the header
        /// node alone.
        /// </summary>
        public static PurifierTreeViewItem ToPurifierTreeViewItem(this ms_quant_composition composition)
        {
            var compNode = new PurifierTreeViewItem(false, false, null, Purifier.IDH_COMPOSITION);
            compNode.SetDynamicFieldValue(QuantitationMethodTree.ItemDynamicFields_e.HelpText.GetFieldName(), HtmlFormattedText.TXT_COMPOSITION_HELP);

            for (int iElem = 0; iElem < composition.getNumberOfElements(); iElem++)
            {
                ms_quant_element elem = composition.getElement(iElem);
                compNode.Items.Add(elem.ToPurifierTreeViewItem());
            }

            return compNode;
        }

        /// <summary>
        /// The element symbol is the label, and its count, turned into a string by concatenation,
        /// is the read-only value.
        /// </summary>
        public static PurifierTreeViewItem ToPurifierTreeViewItem(this ms_quant_element element)
        {
            return new PurifierTreeViewItem(false, false, null, element.getSymbol(), element.getNumber() + "");
        }

        /// <summary>
        /// Returns true only when the named ratio has as many numerators as denominators and every
        /// denominator's name_coefficient key appears among the numerators' keys. For example,
        /// numerators A with 1 and B with 2 match denominators B with 2 and A with 1 in any order,
        /// but changing one denominator to A with 2 fails. Because the keys go into a set, repeated
        /// denominators need only one matching numerator key. A null method or an unknown ratio
        /// name gives false.
        /// </summary>
        internal static bool IsRatioXoverX(this ms_quant_method method, string ratioName)
        {
            bool isxx = false;
            if (method != null && method.GetRatioNames().Contains(ratioName))
            {
                var repRatio = method.getReportRatioByName(ratioName);
                if (repRatio.getNumberOfNumerators() == repRatio.getNumberOfDenominators())
                {
                    isxx = true;
                    //For each numerator there must be a matching denominator with the same reporter and coefficient
                    HashSet<string> hs = new HashSet<string>();
                    for (int iValue = 0; iValue < repRatio.getNumberOfNumerators(); iValue++)
                    {
                        var n = repRatio.getNumeratorByNumber(iValue);
                        hs.Add(n.getName() + "_" + n.getCoefficient());
                    }

                    // The loop stops at the first denominator key missing from the set.
                    for (int iValue = 0; iValue < repRatio.getNumberOfDenominators() && isxx; iValue++)
                    {
                        var d = repRatio.getDenominatorByNumber(iValue);
                        string cmp = d.getName() + "_" + d.getCoefficient();
                        if (!hs.Contains(cmp))
                        {
                            isxx = false;
                        }
                    }
                }
            }

            return isxx;
        }

        #endregion
        /// <summary>
        /// Returns the peptide sequence with modification markers. varMods and summ hold one
        /// character per position: index 0 and the last index are the termini, and residue i-1 of
        /// seq sits at index i. A '0' in both strings means unmodified. Modified termini add the
        /// marker followed by a dot, modified residues add the marker before the residue, and
        /// unmodified termini add nothing.
        /// </summary>
        public static string GetDecoratedSequence(this ms_peptide peptide, bool substituteAmbiguous = true)
        {
            StringBuilder sb = new StringBuilder();

            string seq = peptide.getPeptideStr(substituteAmbiguous);
            string varMods = peptide.getVarModsStr();
            string summ = peptide.getSummedModsStr();
            // When no summed string is available, varMods alone decides which positions count as
            // modified.
            if (summ.IsNullOrWhiteSpace())
            {
                summ = varMods;
            }

            int i;
            char charMod;
            char charSumm;
            // summ is read at the same indexes as varMods, so it must be at least as long as
            // varMods.
            int maxLen = varMods.Length - 1;

            // The loop runs backwards and inserts at the front, so the result reads left to right.
            // For example, varMods 0010 with sequence PK: index 3 is an unmodified terminus and is
            // skipped, index 2 adds the marker before K, index 1 puts P in front, and index 0 is
            // skipped. The result is P, then the marker, then K.
            for (i = maxLen; i >= 0; i--)
            {
                charMod = varMods[i];
                charSumm = summ[i];

                if (charMod == '0' && charSumm == '0')
                {
                    // unmodified, output unless terminal
                    if (i != maxLen && i != 0)
                    {
                        // seq is indexed one lower than the modification strings, because those
                        // strings carry an extra leading terminal position.
                        sb.Insert(0, seq[i - 1]);
                    }
                    continue;
                }

                // modified

                if (i == maxLen || i == 0)
                {
                    // terminal
                    sb.Insert(0, @"\u.");
                    continue;
                }

                // middle of string
                sb.Insert(0, @"\u" + seq[i - 1]);
            }

            return sb.ToString();
        }
        /// <summary>
        /// Fills the resource pattern with five arguments: the decorated sequence, the charge (or
        /// Mr when the charge is 0), a sign, the ions score and an empty string. A charge of 2
        /// gives 2 and +, a charge of -1 gives -1 and -, and a charge of 0 gives Mr with an empty
        /// sign.
        /// </summary>
        public static string GetTreeDisplayString(this ms_peptide peptide)
        {

            string retString = string.Format(resources.Trees.IDS_PEPTIDE_MATCH_NODE_TEXT,
                                     // decorated sequence
                                     peptide.GetDecoratedSequence(),

                                     // charge, or Mr when uncharged
                                     peptide.getCharge() == 0 ? "Mr" : peptide.getCharge() + "",

                                     // charge sign (+-)
                                     peptide.getCharge() == 0 ? "" : peptide.getCharge() < 0 ? "-" : "+",

                                     // ion score
                                     peptide.IonsScore(),

                                     "");



            return retString;
        }

        /// <summary>
        /// Resolves the named modifications through GetModifications and checks them with the
        /// overload below.
        /// </summary>
        public static bool AnyHiddenModifications(this ms_modfile modfile, List<string> modificationNames)
        {
            return AnyHiddenModifications(modfile.GetModifications(modificationNames));
        }

        /// <summary>
        /// Returns true at the first hidden modification; an empty vector returns false.
        /// </summary>
        public static bool AnyHiddenModifications(this ms_modvector modifications)
        {
            for (int modNum = 0; modNum < modifications.getNumberOfModifications(); modNum++)
            {
                var mod = modifications.getModificationByNumber(modNum);

                if (mod.isHidden())
                {
                    return true;
                }
            }

            return false;
        }

        #region Translations

        /// <summary>
        /// Maps each database type to its divider resource string; any other value shows the
        /// unknown text.
        /// </summary>
        public static string ToDisplayString(this DATABASE_TYPE dbtype)
        {
            switch (dbtype)
            {
                case DATABASE_TYPE.AA_DB: return Purifier.IDS_AA_DB_DIVIDER;
                case DATABASE_TYPE.DNA_DB: return Purifier.IDS_NA_DB_DIVIDER;
                case DATABASE_TYPE.SOFT_DB: return Purifier.IDS_SL_DB_DIVIDER;
                default: return Purifier.TXT_UNKNOWN;
            }
        }

        /// <summary>
        /// Each logging level has its own resource string; any other level shows the unknown text.
        /// </summary>
        public static string ToDisplayString(this ms_loggingmonitor.Level_e lvl)
        {
            switch (lvl)
            {
                case ms_loggingmonitor.Level_e.LOG_ERROR: return Purifier.IDS_LVL_ERROR;
                case ms_loggingmonitor.Level_e.LOG_WARNING: return Purifier.IDS_LVL_WARNING;
                case ms_loggingmonitor.Level_e.LOG_INFO: return Purifier.IDS_LVL_INFO;
                case ms_loggingmonitor.Level_e.LOG_DEBUG1: return Purifier.IDS_LVL_DEBUG1;
                case ms_loggingmonitor.Level_e.LOG_DEBUG2: return Purifier.IDS_LVL_DEBUG2;
                case ms_loggingmonitor.Level_e.LOG_DEBUG3: return Purifier.IDS_LVL_DEBUG3;
                default: return Purifier.TXT_UNKNOWN;
            }
        }


        /// <summary>
        /// Nine modification types are mapped; any other value falls through the switch to the
        /// unknown text.
        /// </summary>
        public static string ToDisplayString(this MOD_TYPES modType)
        {
            switch (modType)
            {
                case MOD_TYPES.C_PROTEIN: return Purifier.IDS_MOD_TYPE_C_PROTEIN;
                case MOD_TYPES.C_PROTEIN_RESIDUE: return Purifier.IDS_MOD_TYPE_C_PROTEIN_RESIDUE;
                case MOD_TYPES.C_TERM: return Purifier.IDS_MOD_TYPE_C_TERM;
                case MOD_TYPES.C_TERM_RESIDUE: return Purifier.IDS_MOD_TYPE_C_TERM_RESIDUE;
                case MOD_TYPES.N_PROTEIN: return Purifier.IDS_MOD_TYPE_N_PROTEIN;
                case MOD_TYPES.N_PROTEIN_RESIDUE: return Purifier.IDS_MOD_TYPE_N_PROTEIN_RESIDUE;
                case MOD_TYPES.N_TERM: return Purifier.IDS_MOD_TYPE_N_TERM;
                case MOD_TYPES.N_TERM_RESIDUE: return Purifier.IDS_MOD_TYPE_N_TERM_RESIDUE;
                case MOD_TYPES.RESIDUE: return Purifier.IDS_MOD_TYPE_RESIDUE;
            }

            return Purifier.TXT_UNKNOWN;
        }


        /// <summary>
        /// Each listed fragment series maps to its resource string; unlisted series fall through to
        /// the unknown text.
        /// </summary>
        public static string ToDisplayString(this ms_fragmentationrules.FRAG_SERIES_TYPE series)
        {
            switch (series)
            {
                case ms_fragmentationrules.FRAG_SERIES_TYPE.a_ms_h2o: return Purifier.IDS_FRAG_A_MINUS_H2O;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.a_ms_nh3: return Purifier.IDS_FRAG_A_MINUS_NH3;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.a_series_ion: return Purifier.IDS_FRAG_A_SERIES;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.b_ms_h2o: return Purifier.IDS_FRAG_B_MINUS_H2O;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.b_ms_nh3: return Purifier.IDS_FRAG_B_MINUS_NH3;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.b_series_ion: return Purifier.IDS_FRAG_B_SERIES;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.c_series_ion: return Purifier.IDS_FRAG_C_SERIES;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.d_series_ion: return Purifier.IDS_FRAG_D_SERIES;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.immonium: return Purifier.IDS_FRAG_IMMONIUM;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.internal_ya_series: return Purifier.IDS_FRAG_INTERNAL_YA;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.internal_yb_series: return Purifier.IDS_FRAG_INTERNAL_YB;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.v_series_ion: return Purifier.IDS_FRAG_V_SERIES;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.w_series_ion: return Purifier.IDS_FRAG_W_SERIES;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.x_series_ion: return Purifier.IDS_FRAG_X_SERIES;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.y_ms_h2o: return Purifier.IDS_FRAG_Y_MINUS_H2O;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.y_ms_nh3: return Purifier.IDS_FRAG_Y_MINUS_NH3;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.y_series_ion: return Purifier.IDS_FRAG_Y_SERIES;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.z_ms_1_series_ion: return Purifier.IDS_FRAG_Z_PLUS_1;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.z_ms_2_series_ion: return Purifier.IDS_FRAG_Z_PLUS_2;
                case ms_fragmentationrules.FRAG_SERIES_TYPE.z_series_ion: return Purifier.IDS_FRAG_Z_SERIES;

            }
            return Purifier.TXT_UNKNOWN;

        }

        /// <summary>
        /// Returns true only for an MS1 quantitation method that has integration settings, given a
        /// scan type that matches the integration source. A survey source, compared without case,
        /// needs a survey-class scan at MS level 1; a zoom source needs a zoom-class scan. Any
        /// other source, or a missing method, scan type or integration, gives false. For example,
        /// source Survey with a survey scan at MS level 2 gives false.
        /// </summary>
        public static bool HasMS1QuantDPP_SPPInfo(this ms_quant_method qm,mdroapi.IScanType scanType)
        {
            if (qm != null && qm.IsMS1QuantMethod())
            {
                if (scanType != null && qm.getIntegration() != null)
                {
                    string source = qm.getIntegration().getSource();
                    if (source.EqualsIgnoreCase("survey"))
                    {
                        return (scanType.Class == mdroapi.mdroScanClass_e.mdroScanClassSurvey) && (scanType.MSLevel == 1);
                    }

                    if (source.EqualsIgnoreCase("zoom"))
                    {
                        return scanType.Class == mdroapi.mdroScanClass_e.mdroScanClassZoom;
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
