/*
 * Holds the literal names used to read and write this program's XML documents: many small static
 * classes of attribute names, one class of element names, and one class of namespace URIs paired
 * with schema locations. Every member is an internal const string, so each use compiles to the
 * literal itself and there is no instance or state. XML names and namespace URIs are compared
 * case-sensitively, so each value must match existing documents character for character. Several
 * values differ from their identifiers in case or wording, and the same text often appears in more
 * than one class, so the value, not the identifier, decides what gets matched.
 */
namespace quasanix.purifier_api.xml
{
	#region attribute definitions
		
	/// <summary>
	/// Keeping names per owner lets the same text live in several classes; PeakListID recurs in
	/// SequenceTagTAttributes, and Precursor recurs in lower case in
	/// DistillerReportSupportsAttributes, where it is a different XML name.
	/// </summary>
	internal static class DenovoSolutionsAttributes 
	{
		internal const string PeakListID = "PeakListID";
		internal const string Precursor = "Precursor";
	};

	internal static class DenovotagTabAttributes 
	{
		/// <summary>
		/// clrSuggestSeq begins lower-case among upper-case neighbours; since matching is
		/// case-sensitive, the value must keep exactly this casing.
		/// </summary>
		internal const string ClrSuggestSeq = "clrSuggestSeq";
		internal const string ErrorTag = "ErrorTag";
		internal const string EnzymeType = "EnzymeType";
		internal const string ShowComplement = "ShowComplement";
		/// <summary>
		/// The same text is also XmlElementNames.DenovoSolutions; the two constants are separate,
		/// so changing one leaves the other matching the old name.
		/// </summary>
		internal const string DenovoSolutions = "DenovoSolutions";
		internal const string MissOnePeak = "MissOnePeak";
		internal const string UseJCode = "UseJCode";
		internal const string UseOCode = "UseOCode";
		internal const string UseUCode = "UseUCode";
	};

	internal static class DigestTAttributes 
	{
		internal const string Name = "Name";
		/// <summary>
		/// The identifier says Colour but the stored name is LineColor, and PeakColour likewise
		/// stores PeakColor; only the value reaches the document, so renaming the identifier is
		/// harmless while changing the value is not.
		/// </summary>
		internal const string LineColour = "LineColor";
		internal const string PeakColour = "PeakColor";
		internal const string Charge = "Charge";
		internal const string Show = "Show";
	};

	/// <summary>
	/// Charge repeats DigestTAttributes.Charge, but the colour names here are clrPeak and clrLine
	/// rather than PeakColor and LineColor, so the two classes cannot stand in for each other.
	/// </summary>
	internal static class DigestTabAttributes 
	{
		internal const string Charge = "Charge";
		internal const string ClrPeak = "clrPeak";
		internal const string ClrLine = "clrLine";
	};

	internal static class DistillerDocumentAttributes 
	{
		internal const string ItemTree = "ItemTree";
		internal const string CurrentTree = "CurrentTree";
		internal const string ItemPath = "ItemPath";
		internal const string QuantMatch = "quantMatch";
		internal const string QuantMatch_charge = "quantMatch_charge";
	};

    /// <summary>
    /// From here through DistillerWizardSkipIfParameterAttributes every value begins with a
    /// lower-case letter, unlike most other attribute classes in this file.
    /// </summary>
    internal static class DistillerReportAttributes
    {
        /// <summary>
        /// majorVersion and minorVersion recur with the same text in MasterProjectAttributes; each
        /// class keeps its own copy.
        /// </summary>
        internal const string MajorVersion = "majorVersion";
        internal const string MinorVersion = "minorVersion";
        internal const string Title = "title";
        internal const string Grouping = "grouping";       
        internal const string ProducesMultipleFiles = "producesMultipleFiles";
    }

    internal static class DistillerReportOptionAttributes
    {
        /// <summary>
        /// Value has the same text as DistillerReportParameterAttributes.Value and
        /// ParamAttributes.Value, though each is a separate constant.
        /// </summary>
        internal const string Value = "value";
        internal const string DisplayString = "displayString";
        internal const string Selected = "selected";
    };
    
    internal static class DistillerReportPageAttributes 
	{
		/// <summary>
		/// This identifier is lower-case title, unlike DistillerReportAttributes.Title; both store
		/// the same text, so callers must reference this one by its exact spelling.
		/// </summary>
		internal const string  title = "title";
	}

    internal static class DistillerReportParameterAttributes
    {
        /// <summary>
        /// name appears with identical text in ParamAttributes, DistillerWizardRepeatAttributes and
        /// DistillerWizardSkipIfParameterAttributes; the classes share text but not constants.
        /// </summary>
        internal const string Name = "name";
        internal const string Label = "label";
        internal const string Value = "value";        
        internal const string Help = "help";
        internal const string Type = "type";
        internal const string MapsTo = "mapsTo";
        internal const string FileFilter = "fileFilter";
        internal const string Required = "required";
        /// <summary>
        /// minValue and maxValue are the only identifiers in this class that start lower-case;
        /// their stored text matches the identifiers.
        /// </summary>
        internal const string minValue = "minValue";
        internal const string maxValue = "maxValue";
    };

    internal static class DistillerReportSupportsAttributes
    {       
        internal const string Precursor = "precursor";       
        internal const string Average = "average";
        internal const string Replicate = "replicate";
        internal const string Reporter = "reporter";
        internal const string Multiplex = "multiplex";
        internal const string MultipleSearches = "multipleSearches";
        /// <summary>
        /// The identifier MinimumNoRatios stores the shorter minNoRatios, so a search of documents
        /// must use the value.
        /// </summary>
        internal const string MinimumNoRatios = "minNoRatios";
    }

    internal static class DistillerWizardAttributes
    {
        internal const string GroupRatios = "groupRatios";
        /// <summary>
        /// RatioGroupMinSize stores the much longer manualGroupingMinRatiosPerGroup; the two do not
        /// match word for word.
        /// </summary>
        internal const string RatioGroupMinSize = "manualGroupingMinRatiosPerGroup";       
    }

    internal static class DistillerWizardRepeatAttributes
    {
        /// <summary>
        /// count sits beside name and title; MasterProjectAttributes and SearchStatusListAttributes
        /// also store count under the identifier Count.
        /// </summary>
        internal const string Name = "name";
        internal const string Title = "title";
        internal const string Count = "count";        
    }

    internal static class DistillerWizardSkipIfParameterAttributes
    {
        internal const string Name = "name";
        internal const string Value = "value";
    }

	/// <summary>
	/// Val is stored by seven classes: this one, FragRulesAttributes, MascotDatAttributes,
	/// MassesAttributes, ModFileAttributes, TaxonomyAttributes and UnimodAttributes; each has an
	/// element name of similar wording in XmlElementNames, all lower-case: enzymes,
	/// fragmentation_rules, mascotdat, masses, mod_file, taxonomy and unimod.
	/// </summary>
	internal static class EnzymesAttributes 
	{
		internal const string Val = "Val";
	};
	internal static class FileElementAttributes 
	{
		/// <summary>
		/// configfile is entirely lower-case, not configFile, and must be matched in that form.
		/// </summary>
		internal const string ConfigFile = "configfile";
		internal const string Content = "content";
	};
	internal static class FragRulesAttributes 
	{
		internal const string Val = "Val";
	};
	internal static class FragmentTAttributes 
	{
		/// <summary>
		/// Colour names here put the end first (CTermClr, NTermClr) while FragmentTabAttributes
		/// puts clr first (clrCTerm, clrNTerm); ToolTip here also differs in case from Tooltip
		/// there.
		/// </summary>
		internal const string CTermClr = "CTermClr";
		internal const string NTermCharge = "NTermCharge";
		internal const string CTermCharge = "CTermCharge";
		internal const string Show = "Show";
		internal const string NTermClr = "NTermClr";
		internal const string ToolTip = "ToolTip";
		internal const string Name = "Name";
		internal const string Label = "Label";
		internal const string Instrument = "Instrument";
	};

	internal static class FragmentTabAttributes 
	{
		/// <summary>
		/// Tooltip differs from FragmentTAttributes.ToolTip only in the case of one letter, which
		/// case-sensitive matching treats as a different name.
		/// </summary>
		internal const string Tooltip = "Tooltip";
		internal const string ClrNTerm = "clrNTerm";
		internal const string ClrCTerm = "clrCTerm";
		internal const string Label = "Label";
	};

	internal static class GeneralTabAttributes 
	{
		/// <summary>
		/// clrResidues and clrModResidues keep the lower-case clr prefix used by other tab classes,
		/// while the remaining names here start upper-case.
		/// </summary>
		internal const string ClrResidues = "clrResidues";
		internal const string NumDeciScan = "NumDeciScan";
		internal const string AutoArrange = "AutoArrange";
		internal const string ClrModResidues = "clrModResidues";
		internal const string NumDeciTable = "NumDeciTable";
		internal const string FontSize = "FontSize";
		internal const string MaxThread = "MaxThread";
	};
	/// <summary>
	/// This class and GetSeqOutProtein hold prefixed names of the form msgs:name, unlike every
	/// other constant in this file. Under XML namespace rules the prefix is only a local label for
	/// a namespace, so a document binding the same namespace to another prefix would carry
	/// different text and would not match these literals.
	/// </summary>
	internal static class GetSeqOutAllProteins 
	{
		internal const string Protein = "msgs:protein";
	};
	internal static class GetSeqOutProtein 
	{
		internal const string Accession = "msgs:accession";
		internal const string Database = "msgs:db";
		internal const string Title = "msgs:prot_title";
		internal const string Length = "msgs:prot_len";
		internal const string Pi = "msgs:prot_pi";
		internal const string Sequence = "msgs:prot_sequence";
		internal const string Reference = "msgs:prot_reference";
		internal const string Frame = "msgs:frame";
	};

	internal static class GlobalPrefsAttributes 
	{
		internal const string SpectrumBar = "SpectrumBar";
		internal const string PeaklistBar = "PeaklistBar";
		internal const string Calculator = "Calculator";
		internal const string DatasetExp = "DatasetExp";
		internal const string AnalysisBar = "AnalysisBar";
		internal const string StatusBar = "StatusBar";
		internal const string LargeIcons = "LargeIcons";
		internal const string ToolBar = "ToolBar";
	};
	internal static class HTTPSettingsAttributes 
	{
		/// <summary>
		/// Server also appears as MSBlastAttributes.Server and as the element value Server, which
		/// XmlElementNames stores under the identifier MascotServer.
		/// </summary>
		internal const string Server = "Server";
		internal const string Timeout = "Timeout";
		internal const string Proxy = "Proxy";
		internal const string Protocol = "Protocol";
	};
	internal static class IonSeriesAttributes 
	{
		internal const string Ions = "Ions";
	};
	internal static class LoggingTabAttributes 
	{
		internal const string Logging = "Logging";
		internal const string DeleteLogFile = "DeleteLogFile";
		internal const string DisplayLogPane = "DisplayLogPane";
		internal const string LogToFile = "LogToFile";
		internal const string LogLevels = "LogLevels";
		internal const string DistillerLogLevels = "DistillerLogLevels";
		internal const string MDROLogLevels = "MDROLogLevels";
		internal const string MSParserLogLevels = "MSParserLogLevels";
		internal const string MSQuantLibLogLevels = "MSQuantLibLogLevels";
	};
	internal static class MSBlastAttributes 
	{
		internal const string Server = "Server";
		internal const string HTMLField = "HTMLField";
	};
	internal static class MSBlastServersAttributes 
	{
		internal const string Default = "Default";
	};
	internal static class MascotDatAttributes 
	{
		internal const string Val = "Val";
	};
	internal static class MascotImportOptionsAttributes 
	{
		/// <summary>
		/// firsttime is entirely lower-case, while quantMethod uses an inner capital; both must be
		/// matched exactly as stored.
		/// </summary>
		internal const string QuantMethod = "quantMethod";
		internal const string Firsttime = "firsttime";
	};
	internal static class MascotSearchAttributes 
	{
		/// <summary>
		/// TaskID recurs with this casing in QuantResultAttributes, while SubSearchAttributes
		/// stores taskID and XmlElementNames stores taskId; these three spellings are distinct XML
		/// names.
		/// </summary>
		internal const string TaskID = "TaskID";
		internal const string Loaded = "Loaded";
		internal const string ReportTop = "ReportTop";
		internal const string CacheFileName = "cacheFileName";
	};
	internal static class MascotSearchTabAttributes 
	{
		/// <summary>
		/// ReportTop has the same text as MascotSearchAttributes.ReportTop; the two constants are
		/// independent.
		/// </summary>
		internal const string ReportTop = "ReportTop";
	};
	internal static class MascotServerAttributes 
	{
		internal const string Version = "Version";
		internal const string Username = "Username";
		internal const string URL = "URL";
		internal const string Password = "Password";
	};
	internal static class MascotserversTabAttributes 
	{
		/// <summary>
		/// Default has the same text as MSBlastServersAttributes.Default and
		/// ProcOptEntryAttributes.Default.
		/// </summary>
		internal const string Default = "Default";
	};

	internal static class MassDeltaElementAttributes 
	{
		internal const string Delta = "Delta";
		internal const string Name = "Name";
	};

	internal static class MassMarkerLayoutAttibutes 
	{
		internal const string Orientation = "Orientation";
		internal const string BarHeight = "BarHeight";
		internal const string ShapeHeight = "ShapeHeight";
		internal const string ShapeColor = "ShapeColor";
		internal const string BarHeightMode = "BarHeightMode";
		internal const string BarColor = "BarColor";
		internal const string Shape = "Shape";
		internal const string Bar = "Bar";
		internal const string ShapeHeightMode = "ShapeHeightMode";
	};

	internal static class MassesAttributes 
	{
		internal const string Val = "Val";
	};
	internal static class MasterProjectAttributes 
	{
		internal const string MajorVersion = "majorVersion";
		internal const string MinorVersion = "minorVersion";
		internal const string Current = "current";
		internal const string Count = "count";
	};
	internal static class MasterProjectSearchAttributes 
	{
		internal const string Id = "id";
		internal const string ParserCache = "parserCache";
	};
	internal static class ModAttributes 
	{
		/// <summary>
		/// Name starts upper-case but type starts lower-case within this one class, so each must
		/// keep its own casing.
		/// </summary>
		internal const string Name = "Name";
		internal const string Type = "type";
	};
	internal static class ModFileAttributes 
	{
		internal const string Val = "Val";
	};
	internal static class ModMapModAttributes 
	{
		internal const string Pos = "pos";
		internal const string Mod = "mod";
	};
	internal static class ModificationsAttributes 
	{
		internal const string ICAT = "ICAT";
	};
	internal static class ParamAttributes 
	{
		internal const string Value = "value";
		internal const string Name = "name";
	};
	internal static class PeakListFormatTabAttributes 
	{
		internal const string MassTypeFragment = "MassTypeFragment";
		internal const string UseSNRatioAsIntensity = "UseSNRatioAsIntensity";
		internal const string MassTypePMF = "MassTypePMF";
		internal const string ProcOptHeader = "ProcOptHeader";
		internal const string IncScanName = "IncScanName";
		internal const string SinglePeakList = "SinglePeakList";
		internal const string MGFUserParams = "MGFUserParams";
		internal const string IncScanLabel = "IncScanLabel";
		internal const string MultiplePrecursors = "MultiplePrecursors";
		internal const string TitleIncludePSICV = "TitleIncludePSICV";
		internal const string OutputInstrumentChoice = "OutputInstrumentChoice";
		internal const string OutputInstrument = "OutputInstrument";
		internal const string OutputInstrumentDissType = "OutputInstrumentDissType";
		internal const string OutputCustomParameters = "OutputCustomParameters";
		internal const string CustomParameters = "CustomParameters";
		internal const string OutputFragmentCharge = "OutputFragmentCharge";
		internal const string OutputIonMobility = "OutputIonMobility";
	};
	internal static class PeptideTAttributes 
	{
		internal const string CTermNL = "CTermNL";
		internal const string NTermNL = "NTermNL";
		internal const string Sequence = "Sequence";
		internal const string NLs = "NLs";
		internal const string NTermMod = "NTermMod";
		internal const string CTermMod = "CTermMod";
	};
	internal static class ProcOptEntryAttributes 
	{
		/// <summary>
		/// The matching element name in XmlElementNames is ProcOptEntry, whose stored text is just
		/// Entry.
		/// </summary>
		internal const string Default = "Default";
		internal const string UserName = "UserName";
		internal const string File = "File";
	};
	internal static class ProcOptListAttributes 
	{
		internal const string MDROtype = "MDROtype";
	};
	
	internal static class ProcessedScanRangeAttributes
	{
		internal const string MinScanNumber = "minScanNumber";
		internal const string MaxScanNumber = "maxScanNumber";
	};

	internal static class ProteinTAttributes 
	{
		/// <summary>
		/// Sequence recurs in PeptideTAttributes with the same text and in TargetFDRAttributes as
		/// lower-case sequence, a different XML name.
		/// </summary>
		internal const string Sequence = "Sequence";
		internal const string NTerm = "NTerm";
		internal const string CTerm = "CTerm";
		internal const string PepNTerm = "PepNTerm";
		internal const string PepCTerm = "PepCTerm";
	};
	internal static class QuantMethodExtraAttributes 
	{
		/// <summary>
		/// This class mixes three casing styles, matchedRho, XICThreshold and SimpleRatio, so no
		/// single rule gives the stored form of a name; each value must be used as written.
		/// </summary>
		internal const string MatchedRho = "matchedRho";
		internal const string AllChargeStateThreshold = "allChargeStateThreshold";
		internal const string XICThreshold = "XICThreshold";
		internal const string MaxXICwidth = "maxXICwidth";
		internal const string IsolatedPrecursorThreshold = "isolatedPrecursorThreshold";
		internal const string XICSmooth = "XICSmooth";
		internal const string SimpleRatio = "SimpleRatio";
	};
	internal static class QuantResultAttributes 
	{
		internal const string TaskID = "TaskID";
		/// <summary>
		/// projectStream begins lower-case next to TaskID, which keeps both capitals.
		/// </summary>
		internal const string ProjectStream = "projectStream";
	};
	internal static class QuantTableColumnAttributes 
	{
		internal const string Col = "col";
		internal const string Show = "show";
	};
	internal static class QuantitationAttributes 
	{
		internal const string Counter = "counter";
	};
	internal static class ScanTabAttributes 
	{
		/// <summary>
		/// OverView, ClrScan, ClrText, DrawMethod, ClrBackground, AutoArrange and ClrGrid have the
		/// same text in TicTabAttributes; the inner capital in OverView is part of the name.
		/// </summary>
		internal const string MaxCharge = "MaxCharge";
		internal const string OverView = "OverView";
		internal const string ChargeTicks = "ChargeTicks";
		internal const string ClrScan = "clrScan";
		internal const string ClrText = "clrText";
		internal const string DrawMethod = "DrawMethod";
		internal const string ChargeDistance = "ChargeDistance";
		internal const string ClrBackground = "clrBackground";
		internal const string AutoArrange = "AutoArrange";
		internal const string ClrGrid = "clrGrid";
		internal const string ClrChargeState = "clrChargeState";
		internal const string ClrDistance = "clrDistance";
	};

	internal static class SearchOptionsAttributes 
	{
		/// <summary>
		/// Quantitation and Instrument share their text with XmlElementNames.Quantitation and
		/// FragmentTAttributes.Instrument.
		/// </summary>
		internal const string PepUnit = "PepUnit";
		internal const string FragUnit = "FragUnit";
		internal const string Taxonomy = "Taxonomy";
		internal const string Database = "Database";
		internal const string PepTol = "PepTol";
		internal const string FragTol = "FragTol";
		internal const string Missed = "Missed";
		internal const string ProtMass = "ProtMass";
		internal const string Enzyme = "Enzyme";
		internal const string Instrument = "Instrument";
		internal const string Quantitation = "Quantitation";
		internal const string ErrorTolerant = "ErrorTolerant";
		internal const string Decoy = "Decoy";
		internal const string PepIsotopeError = "PepIsotopeError";
		internal const string Crosslinking = "Crosslinking";
	};
	internal static class SearchParamsAttributes 
	{
		internal const string Boundary = "boundary";
	};
	internal static class SearchStatusAttributes 
	{
		internal const string Id = "id";
	};
	internal static class SearchStatusListAttributes 
	{
		internal const string Count = "count";
	};

	internal static class SeqTagPeakListTAttributes 
	{
		/// <summary>
		/// type is lower-case here, matching the type names in ModAttributes and
		/// SubprojectAttributes.
		/// </summary>
		internal const string Type = "type";
	};

	internal static class SeqTagPeakTAttributes 
	{
		internal const string Virt = "Virt";
		internal const string Miss = "Miss";
		internal const string Nodes = "Nodes";
		internal const string MZ = "MZ";
	};
	internal static class SequenceTagTAttributes 
	{
		internal const string ShowComp = "ShowComp";
		internal const string StartPeakID = "StartPeakID";
		/// <summary>
		/// PeakListID and ErrorTag share their text with DenovoSolutionsAttributes.PeakListID and
		/// DenovotagTabAttributes.ErrorTag.
		/// </summary>
		internal const string PeakListID = "PeakListID";
		internal const string ErrorTag = "ErrorTag";
		internal const string PrecursorCharge = "PrecursorCharge";
		internal const string MissedPeak = "MissedPeak";
		internal const string PrecursorMass = "PrecursorMass";
	};

	internal static class SpotElementAttributes 
	{
		/// <summary>
		/// Clr is stored lower-case as clr, while Style keeps its capital.
		/// </summary>
		internal const string Clr = "clr";
		internal const string Style = "Style";
	};
	internal static class SubSearchAttributes 
	{
		internal const string Title = "title";
		internal const string TaskID = "taskID";
		internal const string ResultFile = "resultFile";
	};
	internal static class SubprojectAttributes 
	{
		/// <summary>
		/// This class mixes capitalised names, such as RawFormat and ProjectPathRel, with
		/// lower-case ones, such as havePeaklist, subProjectName, type and id; havePeaklist keeps a
		/// lower-case l.
		/// </summary>
		internal const string RawFormat = "RawFormat";
		internal const string HavePeaklist = "havePeaklist";
		internal const string ProjectPathRel = "ProjectPathRel";
		internal const string RawPathRel = "RawPathRel";
		internal const string SubProjectName = "subProjectName";
		internal const string Type = "type";
		internal const string Id = "id";
		internal const string RawSampleNumber = "RawSampleNumber";
		internal const string RawPathAbs = "RawPathAbs";
	};
	internal static class SumTagAttributes 
	{
		internal const string Start = "start";
		internal const string End = "end";
		internal const string SourceIndex = "sourceIndex";
	};

	internal static class TargetFDRAttributes 
	{
		/// <summary>
		/// All values here begin lower-case, and targetFDRStr keeps FDR in capitals inside the
		/// name.
		/// </summary>
		internal const string Use = "use";
		internal const string FDRType = "fdrType";
		internal const string TargetFDRStr = "targetFDRStr";
		internal const string Psm = "psm";
		internal const string Sequence = "sequence";
	};

	internal static class TaxonomyAttributes 
	{
		internal const string Val = "Val";
	};

	internal static class TicTabAttributes 
	{
		/// <summary>
		/// Names shared with ScanTabAttributes carry the same text; CursorStyle, ClrCursor, Units,
		/// Units2 and the two Interpolate names appear only here.
		/// </summary>
		internal const string OverView = "OverView";
		internal const string CursorStyle = "CursorStyle";
		internal const string ClrScan = "clrScan";
		internal const string ClrText = "clrText";
		internal const string ClrCursor = "clrCursor";
		internal const string DrawMethod = "DrawMethod";
		internal const string ClrBackground = "clrBackground";
		internal const string AutoArrange = "AutoArrange";
		internal const string Units = "Units";
		internal const string Units2 = "Units2";
		internal const string ClrGrid = "clrGrid";
		internal const string InterpolateDepScans = "InterpolateDepScans";
		internal const string InterpolateCalibScans = "InterpolateCalibScans";
	};
	internal static class UnimodAttributes 
	{
		internal const string Val = "Val";
	};
	internal static class WinPosAttributes 
	{
		/// <summary>
		/// viewID keeps ID in capitals, while the four edge names are plain lower-case words.
		/// </summary>
		internal const string ViewID = "viewID";
		internal const string Top = "top";
		internal const string Bottom = "bottom";
		internal const string Left = "left";
		internal const string Right = "right";
	};
 
	#endregion attribute definitions
	#region element definitions
	/// <summary>
	/// Element names, kept apart from the attribute classes; as with them, the stored text sets
	/// what is matched. Casing varies from entry to entry, such as searchStatus, Quantitation,
	/// dataset and quant_method_extra, so each value must be copied exactly.
	/// </summary>
	internal static class XmlElementNames 
	{
        internal const string SearchStatus = "searchStatus";
        internal const string SearchStatusList = "searchStatusList";
        internal const string MdroMascotSearchStatusStream = "mdroMascotSearchStatusStream";
        internal const string Quantitation = "Quantitation";
		internal const string QuantResult = "QuantResult";
        internal const string DenovoIndex = "DenovoIndex";
		internal const string MascotSearch = "MascotSearch";
		internal const string Fragments = "Fragments";
		internal const string Digests = "Digests";
		internal const string Digest = "Digest";
		/// <summary>
		/// Dataset and Document store all-lower-case text, while neighbouring entries such as
		/// MascotSearch and Digests are capitalised.
		/// </summary>
		internal const string Dataset = "dataset";
		internal const string MascotSearches = "mascotsearches";
		internal const string PeakListFormatTab = "peaklistformatTab";
		internal const string LoggingTab = "loggingTab";
		internal const string DenovotagTab = "denovotagTab";
		internal const string SearchOptions = "SearchOptions";
		internal const string Modifications = "Modifications";
		internal const string IonSeries = "IonSeries";
		internal const string Mod = "Mod";
		internal const string MMLayout = "MMLayout";
		internal const string FragmentTab = "fragmentTab";
		internal const string DigestTab = "digestTab";
		internal const string MascotSearchTab = "mascotSearchTab";
		internal const string MascotImportOptions = "MascotImportOptions";
		internal const string BlueOptions = "blueoptions";
		/// <summary>
		/// QuantMethodExtra is stored with underscores as quant_method_extra, the same style as
		/// mod_file and fragmentation_rules further down.
		/// </summary>
		internal const string QuantMethodExtra = "quant_method_extra";
		internal const string TargetFDR = "targetfdr";
		internal const string ProcessingOptionTab = "processingOptionTab";
		internal const string Associations = "Associations";
		internal const string ProcOptList = "ProcOptList";
		/// <summary>
		/// ProcOptEntry stores only Entry, so the identifier carries context the value lacks.
		/// </summary>
		internal const string ProcOptEntry = "Entry";
		internal const string MassDeltaTab = "massDeltaTab";
        internal const string DistillerMassdelta = "distillerMassdelta";
		internal const string MassDeltas = "massdeltas";
		internal const string Delta = "Delta";
		internal const string TicTab = "ticTab";
		internal const string Spots = "Spots";
		internal const string Spot = "Spot";
		internal const string ScanTab = "scanTab";
		internal const string BlastserverTab = "blastserverTab";
		internal const string BlastServers = "BlastServers";
		internal const string Blast = "Blast";
		internal const string MsBlastserverTab = "msBlastserverTab";
		internal const string MSBlastServers = "MSBlastServers";
		internal const string MSBlast = "MSBlast";
		internal const string GlobalPrefs = "globalPrefs";
		internal const string QuantTableTab = "quantTableTab";
		internal const string QuantTableColumn = "QuantTableColumn";
		internal const string Document = "document";
		internal const string Window = "window";
		internal const string MascotserverTab = "mascotserverTab";
		internal const string MascotConfig = "mascotConfig";
		internal const string DistillerPreferences = "distillerPreferences";
		internal const string DenovoResult = "DenovoResult";
		internal const string SequenceTags = "SequenceTags";
		internal const string Calculator = "Calculator";
		internal const string SummedScans = "SummedScans";
		internal const string Preferences = "preferences";
		internal const string GeneralTab = "generalTab";
		/// <summary>
		/// MascotServer stores Server with a capital, while the Server constant below stores server
		/// in lower case; case-sensitive matching makes these two distinct element names.
		/// </summary>
		internal const string MascotServer = "Server";
		internal const string MascotServers = "MascotServers";
		internal const string HTTP = "HTTP";
		internal const string Enzymes = "enzymes";
		internal const string Masses = "masses";
		internal const string ModFile = "mod_file";
		internal const string Taxonomy = "taxonomy";
		internal const string FragmentationRules = "fragmentation_rules";
		internal const string MascotDat = "mascotdat";
		internal const string File = "file";
		/// <summary>
		/// taskId ends in a lower-case d, unlike the TaskID and taskID attribute names elsewhere in
		/// this file.
		/// </summary>
		internal const string TaskId = "taskId";
		internal const string Title = "title";
		internal const string Server = "server";
		internal const string SubmitTime = "submitTime";
		internal const string ResultsFile = "resultsFile";
		internal const string StatusMsg = "statusMsg";
		internal const string Error = "error";
		internal const string DenovoSolutions = "DenovoSolutions";
		internal const string DenovoSolution = "DenovoSolution";
		internal const string MasterProject = "MasterProject";
		internal const string SubProject = "SubProject";
		internal const string Parameters = "parameters";
		internal const string Searches = "Searches";
		internal const string Search = "Search";
		internal const string SearchParams = "SearchParams";
		internal const string Param = "Param";
		internal const string SubSearches = "SubSearches";
		internal const string SubSearch = "SubSearch";
		internal const string ModMap = "ModMap";
		internal const string Protein = "Protein";
		internal const string Peptide = "peptide";
		internal const string Fragment = "Fragment";
		/// <summary>
		/// SeqTagPeakList and SeqTagPeak store only PeakList and Peak; the SeqTag part of the
		/// identifier is not in the value.
		/// </summary>
		internal const string SeqTagPeakList = "PeakList";
		internal const string SeqTagPeak = "Peak";
		internal const string SequenceTag = "SequenceTag";
		internal const string Sum = "Sum";
		internal const string ProcessedScanRange = "ProcessedScanRange";
		/// <summary>
		/// DenovoConfigurationFiles stores SearchConfigurationFiles; the identifier and the value
		/// share only the last two words.
		/// </summary>
		internal const string DenovoConfigurationFiles = "SearchConfigurationFiles";
		internal const string Unimod = "unimod";


        // Distiller report definition
        internal const string DistillerReport = "DistillerReport";
        /// <summary>
        /// The report and wizard entries store short generic words such as Description, Page,
        /// Parameter and Option; the identifier prefix names the group, while the value alone does
        /// not.
        /// </summary>
        internal const string DistillerReportDescription = "Description";
        internal const string DistillerReportSupports = "Supports";
        internal const string DistillerReportInputs = "Inputs";
        internal const string DistillerReportPage = "Page";
        internal const string DistillerReportHelpText = "HelpText";
        internal const string DistillerReportParameter = "Parameter";
        internal const string DistillerReportOption = "Option";
        internal const string DistillerWizard = "Wizard";
        internal const string DistillerWizardWelcome = "WelcomeText";
        internal const string DistillerWizardCompletion = "CompletionText";
        internal const string DistillerReportConfiguration = "ReportConfiguration";        
        internal const string DistillerWizardRepeat = "Repeat";
        /// <summary>
        /// DistillerWizardAutoOptions stores the longer AutoGenerateOptions, and
        /// DistillerWizardWelcome and DistillerWizardCompletion add Text to their stored names.
        /// </summary>
        internal const string DistillerWizardAutoOptions = "AutoGenerateOptions";
        internal const string DistillerWizardSkipIf = "SkipIf";
        /// <summary>
        /// SkipIfParameter has its own attribute class, DistillerWizardSkipIfParameterAttributes,
        /// holding name and value.
        /// </summary>
        internal const string DistillerWizardSkipIfParameter = "SkipIfParameter";
        
    }

	#endregion element definitions
	#region xml schema string constants
	
	/// <summary>
	/// Each schema has a pair: the _NS constant holds the namespace URI and the _XSD constant holds
	/// the location of that schema's file. A namespace URI is an identifier that XML parsers
	/// compare as text, not an address that is fetched, so changing even one character puts
	/// documents outside the namespace.
	/// </summary>
	internal static class XmlSchemaStrings 
	{
		#region xsi string constants
		/// <summary>
		/// This is the standard XML Schema instance namespace, under which attributes such as
		/// schemaLocation are written; its text is fixed by that standard.
		/// </summary>
		internal const string XSI_NS = "http://www.w3.org/2001/XMLSchema-instance";
		#endregion xsi string constants
		
		#region distiller_data_1 string constants
		/// <summary>
		/// An _NS and _XSD pair fits the space-separated namespace-then-location form that an
		/// xsi:schemaLocation value takes.
		/// </summary>
		internal const string DistillerData1_NS = 
			"http://www.quasanix.com/xmlns/schema/distiller_data_1";
		internal const string DistillerData1_XSD = 
			"http://www.quasanix.com/xmlns/schema/distiller_data_1/distiller_data_1.xsd";
		#endregion distiller_data_1 string constants
		
		#region distiller_preferences_1 string constants
		internal const string DistillerPreferences_NS = 
			"http://www.quasanix.com/xmlns/schema/distiller_preferences_1";
		internal const string DistillerPreferences_XSD = 
			"http://www.quasanix.com/xmlns/schema/distiller_preferences_1/distiller_preferences_1.xsd";
		#endregion distiller_preferences_1 string constants
		
		#region distiller_massdelta_1 string constants
		internal const string DistillerMassDelta_NS = 
			"http://www.quasanix.com/xmlns/schema/distiller_massdelta_1";
		internal const string DistillerMassDelta_XSD = 
			"http://www.quasanix.com/xmlns/schema/distiller_massdelta_1/distiller_massdelta_1.xsd";
		#endregion distiller_massdelta_1 string constants
		
		#region mdro_search_status_1 string constants
		internal const string MdroSearchStatus_NS = 
			"http://www.quasanix.com/xmlns/schema/mdro_search_status_1";
		internal const string MdroSearchStatus_XSD = 
			"http://www.quasanix.com/xmlns/schema/mdro_search_status_1/mdro_search_status_1.xsd";
		#endregion mdro_search_status_1 string constants
		
		#region distiller_denovo_result_1 string constants
		internal const string DeNovo_NS = "http://www.quasanix.com/xmlns/schema/distiller_denovo_result_1";
		internal const string DeNovo_XSD = "http://www.quasanix.com/xmlns/schema/distiller_denovo_result_1/distiller_denovo_result_1.xsd";
		#endregion distiller_denovo_result_1 string constants
		
		#region distiller_master_project_1 string constants
		internal const string MasterProject_NS = 
			"http://www.quasanix.com/xmlns/schema/distiller_master_project_1";
		internal const string MasterProject_XSD = 
			"http://www.quasanix.com/xmlns/schema/distiller_master_project_1/distiller_master_project_1.xsd";
		#endregion distiller_master_project_1 string constants		
		#region distiller_sequencetags_1 string constants
		internal const string SequenceTags_NS = "http://www.quasanix.com/xmlns/schema/distiller_sequencetags_1";
		internal const string SequenceTags_XSD = "http://www.quasanix.com/xmlns/schema/distiller_sequencetag_1/distiller_sequencetag_1.xsd";
		#endregion distiller_sequencetags_1 string constants

        #region distiller_report_definition_1 string constants
        internal const string DistillerReport_NS ="http://www.quasanix.com/xmlns/schema/distiller_report_definition_1";
        internal const string DistillerReport_XSD ="http://www.quasanix.com/xmlns/schema/distiller_report_definition_1/distiller_report_definition_1.xsd";
        #endregion distiller_report_definition_1 string constants
    }
	#endregion xml schema string constants
}
