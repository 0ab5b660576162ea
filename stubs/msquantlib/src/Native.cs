// Stand-in for the native quantitation library: the objects behind the SWIG wrappers' handles.
// It keeps errors, settings and log pumps as the library does, but has no quantitation engine:
// quantitation stops with an error, as the library does when its toolbox is not licensed, and
// nothing here makes up results.
namespace quasanix.msquantlib.native {

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

/// <summary>
/// Hands out the pointers the wrappers hold. A pointer stands for one object until it is deleted;
/// a zero or deleted pointer is a null object.
/// </summary>
internal static class Handles {
  private static readonly Dictionary<IntPtr, object> objects_ = new Dictionary<IntPtr, object>();
  private static long next_ = 0x10000;

  public static IntPtr Add(object o) {
    lock (objects_) {
      next_ += 16;
      IntPtr p = new IntPtr(next_);
      objects_[p] = o;
      return p;
    }
  }

  /// <summary>
  /// The object behind a pointer, or null when the pointer is zero, deleted or of another type.
  /// </summary>
  public static T Get<T>(HandleRef h) where T : class {
    return Get<T>(h.Handle);
  }

  public static T Get<T>(IntPtr p) where T : class {
    lock (objects_) {
      object o;
      return objects_.TryGetValue(p, out o) ? o as T : null;
    }
  }

  /// <summary>
  /// The object a member function is called on. Calling through a null or deleted pointer is a
  /// fault in the caller, reported as the null dereference it is.
  /// </summary>
  public static T Use<T>(HandleRef h) where T : class {
    T o = Get<T>(h);
    if (o == null)
      throw new NullReferenceException(typeof(T).Name + " called through a null or deleted pointer");
    return o;
  }

  public static void Delete(HandleRef h) {
    lock (objects_) {
      objects_.Remove(h.Handle);
    }
  }
}

/// <summary>
/// Severities, on the scale the log pump documents (QuantLibLogMessagePumpImpl): 1 fatal, 2 system,
/// 3 error, 4 normal, 5 warning, 6 info.
/// </summary>
internal static class Severity {
  public const int None = 0;
  public const int Fatal = 1;
  public const int System = 2;
  public const int Error = 3;
  public const int Warning = 5;
}

/// <summary>
/// What QuantlibErrs::logger() points at.
/// </summary>
internal sealed class Logger {
}

/// <summary>
/// The error list every library object that derives from QuantlibErrs carries.
/// </summary>
internal class ErrorList {
  private struct Entry {
    public int Code;
    public int Severity;
    public string Text;
  }

  private readonly List<Entry> entries_ = new List<Entry>();
  private IntPtr logger_ = IntPtr.Zero;

  public bool CombineRepeats { get; set; }

  /// <summary>
  /// Adds an error and passes it on as a log message. With CombineRepeats set, an error equal to
  /// the last one kept is not added again.
  /// </summary>
  public void Add(Msg code, int severity, string text) {
    lock (entries_) {
      if (CombineRepeats && entries_.Count > 0) {
        Entry last = entries_[entries_.Count - 1];
        if (last.Code == (int)code && last.Text == text)
          return;
      }
      entries_.Add(new Entry { Code = (int)code, Severity = severity, Text = text });
    }
    Log(severity, (int)code, text);
  }

  protected virtual void Log(int severity, int msgId, string text) {
  }

  public int Count {
    get { lock (entries_) return entries_.Count; }
  }

  public void Clear() {
    lock (entries_) entries_.Clear();
  }

  /// <summary>
  /// Entries are numbered from 1; a number out of range reads as no error.
  /// </summary>
  public int Code(int num) {
    lock (entries_) return (num >= 1 && num <= entries_.Count) ? entries_[num - 1].Code : (int)Msg.MSG_NO_ERROR;
  }

  public int SeverityOf(int num) {
    lock (entries_) return (num >= 1 && num <= entries_.Count) ? entries_[num - 1].Severity : global::quasanix.msquantlib.native.Severity.None;
  }

  public string Text(int num) {
    lock (entries_) return (num >= 1 && num <= entries_.Count) ? entries_[num - 1].Text : string.Empty;
  }

  /// <summary>
  /// Valid while no error of error severity or worse is kept.
  /// </summary>
  public bool IsValid {
    get {
      lock (entries_) return !entries_.Exists(e => e.Severity != global::quasanix.msquantlib.native.Severity.None && e.Severity <= global::quasanix.msquantlib.native.Severity.Error);
    }
  }

  public static int CodeSeverity(int code) {
    return code == (int)Msg.MSG_NO_ERROR ? global::quasanix.msquantlib.native.Severity.None : global::quasanix.msquantlib.native.Severity.Error;
  }

  public IntPtr LoggerPtr {
    get {
      lock (entries_) {
        if (logger_ == IntPtr.Zero)
          logger_ = Handles.Add(new Logger());
        return logger_;
      }
    }
  }
}

/// <summary>
/// A log message pump; the delegates are the managed overrides the director connected.
/// </summary>
internal sealed class Pump {
  public Delegate WithContext;
  public Delegate WithoutContext;
  public Delegate AddToMonitor;

  /// <summary>
  /// Calls the managed override the way the library's virtual call reaches it. The base pump,
  /// reached when nothing is overridden, drops the message.
  /// </summary>
  public void Send(int severity, int source, int msgId, string text, string srcFileName, int srcFileLineNum, int contextId) {
    if (WithContext != null)
      Invoke(WithContext, severity, source, msgId, text, srcFileName, srcFileLineNum, contextId);
    else if (WithoutContext != null)
      Invoke(WithoutContext, severity, source, msgId, text, srcFileName, srcFileLineNum);
  }

  internal static object Invoke(Delegate d, params object[] args) {
    try {
      return d.DynamicInvoke(args);
    } catch (TargetInvocationException e) when (e.InnerException != null) {
      ExceptionDispatchInfo.Capture(e.InnerException).Throw();
      throw;
    }
  }
}

/// <summary>
/// Result options; the delegates are the managed getters the director connected.
/// </summary>
internal sealed class ResultOptions {
  public Delegate[] Getters = new Delegate[5];
}

/// <summary>
/// QuantlibManager: paths, log pump and masks, thread counts and debug options, plus the error
/// list its projects report to.
/// </summary>
internal sealed class Manager : ErrorList {
  /// <summary>
  /// QuantlibManager.Source_e.SRC_MSQUANTLIB, the source of the library's own messages.
  /// </summary>
  public const int SourceMsQuantLib = 5;
  public const int SourceAll = 0xFFFF;

  private readonly Dictionary<int, uint> logMasks_ = new Dictionary<int, uint>();

  public string XmlSchemaPath;
  public string CachePath;
  public Pump Pump;
  public uint LogMask;
  public uint NumThreadsPerProject = 1;
  public uint NumSubProjectsQuantitatedConcurrently = 1;
  public int DebugOptions;

  public uint GetLogMask(int source) {
    lock (logMasks_) {
      uint mask;
      return logMasks_.TryGetValue(source, out mask) ? mask : LogMask;
    }
  }

  /// <summary>
  /// LogMask is the mask of sources given none of their own; a mask for all sources replaces every
  /// mask set for a single source.
  /// </summary>
  public void SetLogMask(uint mask, int source) {
    lock (logMasks_) {
      if (source == SourceAll) {
        logMasks_.Clear();
        LogMask = mask;
      } else {
        logMasks_[source] = mask;
      }
    }
  }

  protected override void Log(int severity, int msgId, string text) {
    Pump pump = Pump;
    if (pump != null)
      pump.Send(severity, SourceMsQuantLib, msgId, text, string.Empty, 0, 0);
  }
}

/// <summary>
/// QuantlibProject. Errors go to the manager's list, which is where the callers read them.
/// </summary>
internal class Project {
  // QuantlibProject.PROGRESS_STATUS and QUANTITATE_RETURN_VAL values.
  public const int StatusNotStarted = 0;
  public const int StatusRunning = 1;
  public const int StatusCancelRequested = 3;
  public const int StatusStoppedFail = 4;
  public const int QuantFailed = 3;

  private static readonly string[] typeNames_ = { "Standalone", "Subproject", "Memory efficient multifile", "Non-independent multifile" };

  private readonly ErrorList ownErrors_ = new ErrorList();
  private readonly Dictionary<int, string> stepTexts_ = new Dictionary<int, string>();

  public readonly Manager Manager;
  public readonly int Type;
  public ResultOptions ResultOptions;
  public string QuantitationSettings;
  public string MascotDotDat;
  public string QuantCdbFilename;
  public string QuantCacheFilename;
  public string ExistingResultFile;
  public string ExistingCacheFile;
  public string ExistingSettings;
  public int Status = StatusNotStarted;
  public string ProgressText = string.Empty;
  public int StepTaskId = -1;
  public bool HasFailed;

  public Project(Manager manager, int type) {
    Manager = manager;
    Type = type;
  }

  public void Report(Msg code, string text) {
    HasFailed = true;
    (Manager ?? ownErrors_).Add(code, Severity.Error, text);
  }

  public string TypeAsText {
    get { return Type >= 0 && Type < typeNames_.Length ? typeNames_[Type] : string.Empty; }
  }

  public void SetStepText(int task, string text) {
    lock (stepTexts_) stepTexts_[task] = text;
  }

  /// <summary>
  /// The library has no engine here, and the stand-in licence licenses nothing, so quantitation
  /// stops before it starts, as the library does when the quantitation toolbox is not licensed.
  /// </summary>
  public int Quantitate() {
    string text = "Quantitation cannot run: the quantitation toolbox is not licensed";
    Status = StatusStoppedFail;
    ProgressText = text;
    Report(Msg.MSG_QUANTTOOLBOX_NOT_LICENSED, text);
    return QuantFailed;
  }

  public bool Cancel() {
    if (Status != StatusRunning)
      return false;
    Status = StatusCancelRequested;
    return true;
  }

  /// <summary>
  /// Names not set yet are made in the manager's cache folder when asked for.
  /// </summary>
  public bool GetQuantResultsFilenames(out string cdbFile, out string cacheFile, bool generateIfNotSet) {
    if (string.IsNullOrEmpty(QuantCdbFilename) && generateIfNotSet) {
      string folder = Manager != null && !string.IsNullOrEmpty(Manager.CachePath) ? Manager.CachePath : Path.GetTempPath();
      QuantCdbFilename = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".cdb");
      QuantCacheFilename = QuantCdbFilename + ".cache";
    }
    cdbFile = QuantCdbFilename ?? string.Empty;
    cacheFile = QuantCacheFilename ?? string.Empty;
    if (cdbFile.Length == 0) {
      Report(Msg.MSG_EMPTY_QUANT_RESULTS_FILENAMES, "No quantitation results file names are set");
      return false;
    }
    return true;
  }

  public bool SaveQuantitation(string filename) {
    Report(Msg.MSG_NO_QUANTITATION_DATA_TO_EXPORT, "There is no quantitation data to save to " + filename);
    return false;
  }
}

/// <summary>
/// QuantlibFileProject: a project read from a project (.rov) file, which needs the raw-data
/// engine; the stand-in opens none.
/// </summary>
internal sealed class FileProject : Project {
  public FileProject(Manager manager) : base(manager, 0) {
  }

  public bool Open(string filename) {
    if (string.IsNullOrEmpty(filename) || !File.Exists(filename)) {
      Report(Msg.MSG_NOSUCHFILE, "No such file: " + filename);
      return false;
    }
    Report(Msg.MSG_OPEN_PROJECT_FILE_FAIL, "Cannot open project file " + filename + ": no raw-data engine");
    return false;
  }

  public bool NoProject() {
    Report(Msg.MSG_NOROVERPROJECT, "No project file is open");
    return false;
  }
}

/// <summary>
/// QuantlibMasterProject: the subprojects of an independent multifile project.
/// </summary>
internal sealed class MasterProject : Project {
  public readonly List<Project> Subprojects = new List<Project>();
  public string MdroProcessingOptions;
  public string XmlExportPath;
  public bool SkipLFQTimeAlignment;

  public MasterProject(Manager manager, int type) : base(manager, type) {
  }

  public bool AddSubproject(Project subproject) {
    if (subproject == null) {
      Report(Msg.MSG_FAIL_TO_ADD_INVALID_SUBPROJECT, "Cannot add a null subproject");
      return false;
    }
    lock (Subprojects) Subprojects.Add(subproject);
    return true;
  }
}

/// <summary>
/// QuantlibQuantitationProject: raw files, a search results file and processing options.
/// </summary>
internal sealed class QuantitationProject : Project {
  // QuantlibProject.PRJ_TYPE values that hold one raw file.
  private const int Standalone = 0;
  private const int Subproject = 1;

  public readonly List<Tuple<string, int, int>> RawFiles = new List<Tuple<string, int, int>>();
  public string SearchResultsFile;
  public string MdroProcessingOptions;
  public IntPtr PeakListsMetaData;

  public QuantitationProject(Manager manager, int type) : base(manager, type) {
  }

  /// <summary>
  /// A standalone project or a subproject holds one raw file; a file and sample already added is
  /// refused.
  /// </summary>
  public bool AddRawFile(string filename, int format, int sampleNumber) {
    lock (RawFiles) {
      if (RawFiles.Exists(f => f.Item1 == filename && f.Item3 == sampleNumber)) {
        Report(Msg.MSG_DUPLICATE_FILENAME, "Raw file already added: " + filename);
        return false;
      }
      if ((Type == Standalone || Type == Subproject) && RawFiles.Count > 0) {
        Report(Msg.MSG_ONLY_ONE_RAW_FILE_FOR_THIS_PRJ_TYPE, "Only one raw file is allowed for this project type: " + filename);
        return false;
      }
      RawFiles.Add(Tuple.Create(filename, format, sampleNumber));
    }
    return true;
  }

  public bool SetPeakListsMetaData(IntPtr pUnk) {
    if (pUnk == IntPtr.Zero) {
      Report(Msg.MSG_UNABLE_TO_USE_META_DATA, "No peak lists meta data collection");
      return false;
    }
    PeakListsMetaData = pUnk;
    return true;
  }
}

/// <summary>
/// The licence object. It sits on a licence server that is not here, so it always refuses: no
/// feature is licensed and the reason for viewer mode is a missing licence.
/// </summary>
internal sealed class Licence : ErrorList {
  /// <summary>
  /// ms_purifierlic.ViewerModeReason_e.LICENCE_FILE_MISSING.
  /// </summary>
  public const int ReasonLicenceFileMissing = 1;

  private static readonly object lock_ = new object();
  private static IntPtr licensedFeatures_ = IntPtr.Zero;

  /// <summary>
  /// The library's own licence object, owned by the library and never deleted.
  /// </summary>
  public static IntPtr LicensedFeatures {
    get {
      lock (lock_) {
        if (licensedFeatures_ == IntPtr.Zero)
          licensedFeatures_ = Handles.Add(new Licence());
        return licensedFeatures_;
      }
    }
  }

  public bool IsFeatureLicensed(int feature) {
    return false;
  }
}

/// <summary>
/// A std::vector behind vectori or VectorString; range faults come back as the exceptions SWIG
/// raises for them.
/// </summary>
internal sealed class NativeVector<T> {
  public readonly List<T> Items;

  public NativeVector() {
    Items = new List<T>();
  }

  public static Exception CheckIndex(int index, int size) {
    return (index >= 0 && index < size) ? null : new ArgumentOutOfRangeException("index", "Index out of range");
  }
}

}
