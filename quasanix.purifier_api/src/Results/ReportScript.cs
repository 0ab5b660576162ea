using Alphaleonis.Win32.Filesystem;
using quasanix.msparser;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using static quasanix.purifier_api.Results.ReportingMethods;
using quasanix.msquantlib;

namespace quasanix.purifier_api.Results
{
  /// <summary>
  /// This class holds details for a given installed report and runs this script
  /// with a provided configuration to produce a report.
  /// </summary>
  public class ReportScript : ErrorHandler
  {
    /// <summary>
    /// Defines the languages in which a report can be written
    /// </summary>
    public enum ReportLanguages_e
    {
      /// <summary>
      /// This report file is not recognized as Python or R
      /// </summary>
      Unknown,
      /// <summary>
      /// This report is written in Python
      /// </summary>
      Python,
      /// <summary>
      /// This report is written in R
      /// </summary>
      R,
      xR = R
    }

    /// <summary>
    /// The language in which this report is written, Unknown if not recognized
    /// </summary>
    public ReportLanguages_e Language
    {
      get
      {
        // The check ignores case, so ".R" and ".r" both count as R.
        if (Path.ToLower().EndsWith(".py"))
          return ReportLanguages_e.Python;
        else if (Path.ToLower().EndsWith(".r"))
          return ReportLanguages_e.R;
        return ReportLanguages_e.Unknown;
      }
    }

    /// <summary>
    /// The string Title of this report
    /// </summary>
    public string Title { get; internal set; }

    /// <summary>
    /// The string described as grouping which the report XML can allow any non-null value or empty
    /// </summary>
    public string Grouping { get; internal set; } = string.Empty;

    /// <summary>
    /// The full path of this report
    /// </summary>
    public string Path { get; internal set; }

    /// <summary>
    /// Whether or not this is a user-defined script (as opposed to internal purifier scripts)
    /// </summary>
    public bool IsUserScript { get; internal set; }

    /// <summary>
    /// The description of this report
    /// </summary>
    public string Description { get; internal set; }

    /// <summary>
    /// These are the wizard pages. The wizard is null when the XML has no Wizard element.
    /// </summary>
    public ReportWizard Wizard { get; internal set; }

    public bool IsWizard { get { return Wizard != null && Wizard.Count > 0; } }

    /// <summary>
    /// An optional array of ratios for selecting only a sample of ratios
    /// </summary>
    public RatioSampleInfo[] RatioSampleInfo { get; set; }

    /// <summary>
    /// This holds parameters declared outside the wizard. It is null when the XML has no
    /// ReportConfiguration element, unless an accession parameter is set later.
    /// </summary>
    public ReportConfiguration Configuration { get; internal set; }

    public bool HasConfiguration { get { return Configuration != null && Configuration.Count > 0; } }

    /// <summary>
    /// Whether or not this report is suitable for an Average protocol experiment
    /// </summary>
    public bool IsAverage { get; internal set; }

    /// <summary>
    /// Whether or not this report is suitable for an Multiplex protocol experiment
    /// </summary>
    public bool IsMultiplex { get; internal set; }

    /// <summary>
    /// Whether or not this report is suitable for an Multiple Searches protocol experiment
    /// </summary>
    public bool IsMultipleSearches { get; internal set; }

    /// <summary>
    /// Whether or not this report produces multiple output files
    /// </summary>
    public bool IsProducesMultipleFiles { get; internal set; }

    /// <summary>
    /// Whether or not this report is suitable for an Precursor protocol experiment
    /// </summary>
    public bool IsPrecursor { get; internal set; }

    /// <summary>
    /// Whether or not this report is suitable for an Replicate protocol experiment
    /// </summary>
    public bool IsReplicate { get; internal set; }

    /// <summary>
    /// Whether or not this report is suitable for an Reporter protocol experiment
    /// </summary>
    public bool IsReporter { get; internal set; }

    /// <summary>
    /// Minimum Number of Ratios required
    /// </summary>
    public int? MinimumNoRatios { get; internal set; }

    /// <summary>
    /// All ErrorHandler members delegate to this instance, so errors from the script run and from
    /// parsing accumulate here.
    /// </summary>
    private ErrorHandler errorHandler_ = ErrorHandlerHelper.CreateErrorHandler();


    /// <summary>
    /// Returns whether a given protocol type is supported by this report
    /// </summary>
    /// <param name="protocol">A string describing the protocol used in searches</param>
    /// <returns>Whether or not this report is suitable for this protocol type of experiment</returns>
    public bool IsProtocolSupported(string protocol)
    {
      // Multiple-searches support is not reachable through this check. Any unrecognised protocol
      // is reported as unsupported.
      if( protocol.EqualsIgnoreCase("average") ) return IsAverage;
      if( protocol.EqualsIgnoreCase("precursor") ) return IsPrecursor;
      if( protocol.EqualsIgnoreCase("replicate") ) return IsReplicate;
      if( protocol.EqualsIgnoreCase("reporter") ) return IsReporter;
      if( protocol.EqualsIgnoreCase("multiplex") ) return IsMultiplex;
      return false;
    }

    /// <summary>
    /// Gets the full action options of this report, the action options are a bitmask combined value (see <see cref="ReportInputParameter.ParameterTypes_e"/>) 
    /// </summary>
    /// <param name="defaultValue">An optional value to return if no actions are defined (default details output) default value is 5</param>
    /// <returns>A combined unsigned integer describing the actions of this report</returns>
    public uint GetActionOptions(uint defaultValue = 5)
    {
      // Every action-option parameter is OR-ed together, and wizard values take precedence. For
      // example, values 1 and 4 give 5. Configuration values are only used when the wizard yields
      // 0, and an unparsable value counts as 0.
      uint actionOptions = 0;
      if( IsWizard )
      {
        var actionOptionValues = Wizard.AsDepthFirst().Where(p=>p.MapsTo == PurifierRes.IDS_ACTION_OPTIONS);
        if( actionOptionValues != null )
        {
          foreach( var newParam in actionOptionValues )
            actionOptions |= (uint) newParam.Value.ToInt(0);
        }
      }
      if( actionOptions == 0 && HasConfiguration )
      {
        var actionOptionValues = this.Configuration.Where(p => p.MapsTo == PurifierRes.IDS_ACTION_OPTIONS);
        if( actionOptionValues != null )
        {
          foreach( var newParam in actionOptionValues )
            actionOptions |= (uint) newParam.Value.ToInt(0);
        }
      }      
      // A total of 0 cannot be told apart from "nothing set", so it also falls back to the
      // default.
      if( actionOptions == 0 ) actionOptions = defaultValue;
      return actionOptions;
    }

    /// <summary>
    /// Gets the preferred report export file type for the report (returns any exportfiletype of the report wizard and if
    /// not found checks the reports configuration XR)
    /// </summary>
    /// <param name="defaultValue">An optional default value to report</param>
    /// <returns>A string describing the preferred EXPORTFILETYPE for this report (default output)</returns>
    public string GetExportFileType(string defaultValue = ".htm")
    {      
      string exportFileType = string.Empty;
      if( IsWizard )
      {
        // The first wizard match in depth-first order wins. A blank value falls through to the
        // configuration, and then to the default.
        var type = Wizard.AsDepthFirst().Where(p => p.MapsTo == PurifierRes.IDS_EXPORTFILETYPE)?.FirstOrDefault();
        if( type != null ) { exportFileType = type.Value; }
      }
      if( exportFileType.IsNullOrWhiteSpace() && this.HasConfiguration )
      {
        var type = this.Configuration.Where(p => p.MapsTo == PurifierRes.IDS_EXPORTFILETYPE)?.FirstOrDefault();
        if( type != null ) exportFileType = type.Value;
      }
      if( exportFileType.IsNullOrWhiteSpace() ) exportFileType = defaultValue;
      return exportFileType;
    }

    /// <summary>
    /// Returns whether a given named parameter is present in either the wizard or the configuration 
    /// 
    /// Only parameters explicitly added into the wizard or configuration will be visible / accessible
    /// 
    /// Accession Names are always accessible / returned as parameters (regardless of whether they are present in the wizard or configuration
    /// 
    /// ONLY those parameters listed in the report XML description will be accessible, any other parameters requested will NOT be found
    /// 
    /// </summary>
    /// <param name="parameterName">The Name of the Parameter (or if the parameter provides a MapsTo value that too)</param>
    /// <returns>If this parameter is present</returns>
    public bool IsParameterPresent( string parameterName )
    {
      // Accession names always count as present, even when no parameter carries them yet, so that
      // SetParameterValue can add them.
      if( StandardReportOptions.IsAccessionInCV( parameterName ) )
        return true;
      if( IsWizard && Wizard.AsDepthFirst().Where( p => p.MapsTo == parameterName || p.Name == parameterName )?.FirstOrDefault() != null )
        return true;
      if( HasConfiguration && Configuration.Where( p => p.MapsTo == parameterName || p.Name == parameterName )?.FirstOrDefault() != null )
        return true;
      return false;
    }

    /// <summary>
    /// Sets the parameter called "parameterName" with the provided values, will add any more values past the end of an
    /// existing list of parameters if multiple parameters previously existed
    /// </summary>
    /// <param name="parameterName">The Name of the Parameter to set</param>
    /// <param name="parameterValues">The values to set for that parameter</param>
    /// <returns>Success, may fail if the parameter does exist or it was a read-only / system parameter</returns>
    public bool SetParameterValue( string parameterName, params string[] parameterValues )
    {
      // At least one value is required, so an empty call never clears a parameter.
      if( parameterValues == null || parameterValues.Length == 0 ) return false;
      if( IsParameterPresent( parameterName ) )
      {
        if( IsWizard )
        {
          // Matches are collected in depth-first order. Value i goes to match i, and any extra
          // values become new parameters on the last wizard page.
          var p = Wizard.AsDepthFirst().Where( pp => pp.Name == parameterName || pp.MapsTo == parameterName );
          if( p != null )
          {
            var p2 = new List<ReportInputParameter>( p );
            if( p2.Count > 0 )
            {
              for( int i = 0; i < parameterValues.Length; i++ )
              {
                if( i >= p2.Count )
                {
                  var value = new ReportInputParameter() { Name = parameterName, MapsTo = parameterName, Value = parameterValues[i] };
                  this.Wizard[this.Wizard.Count-1].AddParameter( value );
                }
                else
                  p2[i].Value = parameterValues[i];
              }
              // The wizard takes priority. Once it holds a match, the configuration is left
              // unchanged even if it has the same name.
              return true;
            }
          }
        }
        if( HasConfiguration )
        {
          var p = Configuration.Where( pp => pp.Name == parameterName || pp.MapsTo == parameterName );
          if( p != null )
          {
            var p2 = new List<ReportInputParameter>( p );
            if( p2.Count > 0 )
            {
              for( int i = 0; i < parameterValues.Length; i++ )
              {
                if( i >= p2.Count )
                {
                  var value = new ReportInputParameter() { Name = parameterName, MapsTo = parameterName, Value = parameterValues[i] };
                  this.Configuration.AddParameter( value );
                }
                else
                  p2[i].Value = parameterValues[i];
              }
              return true;
            }
          }
        }
        // This is reached only for accession names with no existing match. Each value is appended
        // as a new configuration parameter, creating the configuration if needed.
        if( StandardReportOptions.IsAccessionInCV( parameterName ) )
        {
          if( Configuration == null ) Configuration = new ReportConfiguration();
          foreach( var value in parameterValues )
          {
            this.Configuration.AddParameter( new ReportInputParameter() { Name = parameterName, MapsTo = parameterName, Value = value } );
          }
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Retrieves a enumerable set of all values for the given parameter name
    /// </summary>
    /// <param name="parameterName">The Name of the Parameter to retrieve</param>
    /// <param name="lastWizardPageIndex">An optional index of the last wizard page to search</param>
    /// <returns>The values for the parameter, each value in the enumerable set is a separate parameter with the same name each with different values</returns>
    public IEnumerable<string> GetParameterValues( string parameterName, int? lastWizardPageIndex = null )
    {
      if( IsParameterPresent( parameterName ) )
      {
        if( IsWizard )
        {
          // lastWizardPageIndex limits the search to earlier pages. Configuration values always
          // follow the wizard values.
          foreach( var p in Wizard.AsDepthFirst( lastWizardPageIndex ) )
          {
            if( p.MapsTo == parameterName || p.Name == parameterName )
              yield return p.Value;
          }
        }
        if( HasConfiguration )
        {
          foreach( var p in Configuration )
          {
            if( p.MapsTo == parameterName || p.Name == parameterName )
              yield return p.Value;
          }
        }
      }
    }

    /// <summary>
    /// Gets all report specific parameters (this excludes core system/accessionname parameters)
    /// </summary>
    /// <returns>An enumerable collection of all of this reports setting parameters excluding core system/accessionname parameters</returns>
    public IEnumerable<ReportInputParameter> ReportSpecificParameters()
    {
      // Configuration parameters whose name already appeared in the wizard are skipped. Duplicates
      // inside the wizard itself are all returned.
      HashSet<string> seen = new HashSet<string>();
      if( this.IsWizard )
      {
        foreach( var p in Wizard.AsDepthFirst() )
        {
          if( !StandardReportOptions.IsAccessionInCV( p.Name ) && !StandardReportOptions.IsAccessionInCV( p.MapsTo ) )
          {
            seen.Add( p.Name );
            yield return p;
          }
        }
      }
      if( this.HasConfiguration )
      {
        foreach( var p in Configuration )
        {
          if( !StandardReportOptions.IsAccessionInCV( p.Name ) && !StandardReportOptions.IsAccessionInCV( p.MapsTo ) && !seen.Contains( p.Name ) )
            yield return p;
        }
      }
    }

    /// <summary>
    /// Runs a report script with a given XML option filename
    /// </summary>
    /// <param name="optFile">The full path of the configuration options XML file</param>
    /// <returns>A return code which denotes success (0 = OK) if greater than this the codes are <see cref="ErrorCodes_e"/> else typical POSIX codes are returned
    /// any script print messages are written to the configured log via the <see cref="getLoggingMonitor"/>
    /// </returns>
    public int RunReport( string optFile )
    {
      try
      {
        if( !isValid() ) return getLastError();
        if( !Path.IsNullOrWhiteSpace() )
        {
          var procInfo = this.getProcessStartInfo( optFile );
          var newproc = new Process() { StartInfo = procInfo };
          newproc.OutputDataReceived += new DataReceivedEventHandler( scriptLogStandardOut );
          newproc.ErrorDataReceived += new DataReceivedEventHandler( scriptHandleErrorOut );
          newproc.Start();
          // Both streams must be read asynchronously after Start. Otherwise a script that fills
          // one redirected pipe can block, and WaitForExit would never return.
          newproc.BeginErrorReadLine();
          newproc.BeginOutputReadLine();
          newproc.WaitForExit();
          var exitCode = newproc.ExitCode;
          newproc.Dispose();
          // A zero exit code is still reported as 1 if any stderr line added an error during the
          // run.
          if( exitCode == 0 )
          {
            if( !isValid() ) exitCode = 1;
          }
          return exitCode;
        }
        else
          addError( ErrorCodes_e.ERR_FILE_MISSING, ErrorCodes_e.ERR_FILE_MISSING.GetErrorString( this.Title ) );

      }
      catch( Exception e )
      {
        getLoggingMonitor().LogException( e, ms_loggingmonitor.Source_e.SRC_PURIFIERDLL, PurifierApiEnvironment.IsLogExceptionStackTrace );
        var purEx = e.ToPurifierException();
        addError( purEx.ErrorCode, purEx.Message );
      }
      // This is returned when the script path is empty or an exception was caught. Both cases are
      // recorded as errors first.
      return 1;
    }

    /// <summary>
    /// Runs a report script asynchronously with a given XML option filename and provides progress feedback
    /// to the client via the provided progress wrapper
    /// </summary>
    /// <param name="optFile">The full path of the configuration options XML file</param>
    /// <param name="progress">A progress wrapper for providing progress feedback</param>
    /// <param name="numberOfProgressJobs">The number of jobs intrinsic to this script, if not set it expects
    /// the script to provide this information</param>
    /// <returns>A non-UI task which will complete once the script has run, returns the script's exit code or an error code on failure</returns>

    public Task<int> RunReportAsync( string optFile, PurifierProgressWrapper progress, int? numberOfProgressJobs = null )
    {
      // When an earlier error is already recorded, a completed task returning that error code is
      // returned instead of running the script.
      if( !isValid() ) return Task<int>.Factory.StartNew( () => { return getLastError(); } );

      try
      {
        // The bar is set to indeterminate until the script reports its first progress line.
        progress.UpdateProgressIndeterminate( string.Empty, ProgressStatus.Running, -1 );
        var procInfo = this.getProcessStartInfo( optFile );
        var newproc = new Process();
        LockableValue<bool> finished = new LockableValue<bool>( false );
        // This watcher polls every 200 ms for a cancel request and kills the process. The catch
        // swallows the error when the process has not started yet or has already exited. The loop
        // ends once the run task sets finished.
        Task.Factory.StartNew( () =>
        {
          while( !finished.Value )
          {
            if( progress.IsCancelRequested() )
            {
              try
              {
                newproc.Kill();
              }
              catch
              {
              }
              finished.Value = true;
            }
            Thread.Sleep( 200 );
          }
        } );
        newproc.StartInfo = procInfo;
        newproc.EnableRaisingEvents = true;
        // The script runs on a separate task. Handlers are attached before Start, because output
        // events raised before subscription would be lost.
        return Task<int>.Factory.StartNew( () =>
          {
            try
            {
              double? totalPerTask;
              string lastTaskName = string.Empty;
              int task = 0;
              short totalCompleted = 20;
              totalPerTask = numberOfProgressJobs == null ? null : (double?) (80.0 / numberOfProgressJobs.Value);
              newproc.OutputDataReceived += new DataReceivedEventHandler( ( s, e ) =>
              {
                // The CSV line is split before the null check, so a null Data (sent once when the
                // stream closes) reaches SplitCSV.
                var values = new List<string>( e.Data.SplitCSV() );

                // Progress lines have the form "Progress,current,total,task name". They drive the
                // progress wrapper and are never passed on to the log handler.
                if( !e.Data.IsNullOrWhiteSpace() && values[0] == "Progress" )
                {
                  // the last parameter always is the task type, please don't output anything else after the task type
                  // in the csv line.
                  if( values.Count >= 4 && lastTaskName != values[3] )
                  {
                    // A "writing report" line with current -1 only marks an indeterminate phase,
                    // so it does not count as a new task. A later determinate "writing report"
                    // line does.
                    if( !values[3].EqualsIgnoreCase("writing report") || values[1].ToDouble(0) != -1 )
                    {
                      lastTaskName = values[3];
                      ++task;
                    }
                  }
                  if( progress != null )
                  {
                    double current = values[1].ToDouble(0);
                    double total = values[2].ToDouble(0);
                    // A zero total gives Infinity or NaN here, and the short casts below then
                    // produce an unspecified value.
                    double p = ( current / total ) * 100.0;
                    totalCompleted = 0;
                    // A current value of -1 switches the bar to indeterminate and skips the
                    // percentage update for that line.
                    if( current == -1 )
                    {
                      progress.UpdateProgressIndeterminate( string.Empty, ProgressStatus.Running, -1 );
                      return;
                    }
                    // With a known job count, the first 20% is reserved, and each task gets an
                    // equal share of the remaining 80%. For example, with 4 jobs, task 2 at 50%
                    // gives 20 + 20*1 + (20/100)*50 = 50.
                    if( numberOfProgressJobs != null )
                    {
                      totalCompleted = 20;
                      totalCompleted += (short) ( totalPerTask * (double) ( task - 1 ) );
                      totalCompleted += (short) ( ( totalPerTask.Value / 100.0 ) * p );
                    }
                    else
                    {
                      // Without a job count, the overall progress equals the progress of the
                      // current task.
                      totalCompleted = (short) p;
                    }
                    progress.UpdateProgress( 1, (short) p, totalCompleted, false, values[3], ProgressStatus.Running );
                  }
                  else
                    PurifierApiEnvironment.LoggingMonitor.LogMessage( e.Data, ms_loggingmonitor.Source_e.SRC_PURIFIERDLL, ms_loggingmonitor.Level_e.LVL_CONFIG, 263068 );
                  return;
                }
                scriptLogStandardOut( s, e );
              } );
              newproc.ErrorDataReceived += new DataReceivedEventHandler( scriptHandleErrorOut );
              newproc.Start();
              newproc.BeginErrorReadLine();
              newproc.BeginOutputReadLine();
              newproc.WaitForExit();
              // Setting finished stops the cancel watcher loop after a normal exit.
              finished.Value = true;
              return newproc.ExitCode;
            }
            catch( Exception e )
            {
              PurifierApiEnvironment.LoggingMonitor.LogException( e, ms_loggingmonitor.Source_e.SRC_PURIFIERDLL, PurifierApiEnvironment.IsLogExceptionStackTrace );
              var purEx = e.ToPurifierException();
              addError( purEx.ErrorCode, e.Message );
            }
            // This code is returned when starting or waiting on the process throws. The error is
            // also recorded on this report.
            return 267009;
          }
        );
      }
      catch( Exception e )
      {
        var purEx = e.ToPurifierException();
        PurifierApiEnvironment.LoggingMonitor.LogException( purEx, ms_loggingmonitor.Source_e.SRC_PURIFIERDLL, PurifierApiEnvironment.IsLogExceptionStackTrace );
        addError( purEx.ErrorCode, e.Message );
      }
      // This is reached only when setting up the run throws. The task then returns the last
      // recorded error code.
      return Task<int>.Factory.StartNew( () => { return getLastError(); } );
    }

    /// <summary>
    /// Any non-blank stderr line is recorded as a report script error, so the error handler no
    /// longer counts as valid.
    /// </summary>
    private void scriptHandleErrorOut( object sender, DataReceivedEventArgs e )
    {
      if( e != null && !e.Data.IsNullOrWhiteSpace() )
      {
        addError( ErrorCodes_e.ERR_REPORSCRIPT_ERROR, ErrorCodes_e.ERR_REPORSCRIPT_ERROR.GetErrorString( Path, e.Data ) );
      }
    }

    /// <summary>
    /// Only stdout lines containing an LVL_ token that names a Level_e value are logged. Lines
    /// without one are dropped. Progress lines are ignored here because the async runner handles
    /// them.
    /// </summary>
    private void scriptLogStandardOut( object sender, DataReceivedEventArgs e )
    {
      if( !e.Data.IsNullOrWhiteSpace() )
      {
        var values = new List<string>( e.Data.SplitCSV() );
        if( values[0] == "Progress" )
        {
          return;
        }

        values.Clear();
        // The line is split on whitespace to find the level token anywhere in the message. The
        // whole original line is the text that gets logged.
        foreach( var newValue in Regex.Split( e.Data, @"\s+" ) )
          values.Add( newValue.Trim() );
        var levelString = values.Where( v => v.StartsWith( "LVL_" ) )?.FirstOrDefault();
        if( !levelString.IsNullOrWhiteSpace() )
        {
          levelString = levelString.Trim();
          if( Enum.TryParse<ms_loggingmonitor.Level_e>( levelString, out ms_loggingmonitor.Level_e lvl ) )
          {
            if( PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet( lvl, ms_loggingmonitor.Source_e.SRC_PURIFIERDLL ) )
            {
              PurifierApiEnvironment.LoggingMonitor.logMessage( lvl, ms_loggingmonitor.Source_e.SRC_SCRIPT, 0, e.Data, 0 );
            }
          }
        }
      }
    }

    private ProcessStartInfo getProcessStartInfo( string optFile )
    {
      if( !Path.IsNullOrWhiteSpace() )
      {
        // Any non-R script, including an Unknown language, is run with the Python executable.
        var exe = Language == ReportLanguages_e.R ? PurifierApiEnvironment.RExecutablePath : PurifierApiEnvironment.PythonExecutablePath;
        // A relative executable path starting with "./" or ".\" that is not found from the working
        // directory is resolved against the application directory.
        if( !File.Exists( exe ) && ( exe.StartsWith( "./" ) || exe.StartsWith( ".\\" ) ) )
        {
          var combinedPath = Alphaleonis.Win32.Filesystem.Path.Combine( PurifierApiEnvironment.ApplicationDirectory, exe );
          if( File.Exists( combinedPath ) )
            exe = combinedPath;
        }
        PurifierApiEnvironment.LoggingMonitor.LogMessage( exe + '"' + Path + "\" \"" + optFile + "\"", ms_loggingmonitor.Source_e.SRC_PURIFIERDLL, ms_loggingmonitor.Level_e.LVL_CONFIG, 263068 );
        // The script path and the options file are both quoted, so paths that contain spaces reach
        // the interpreter as single arguments.
        return new ProcessStartInfo( exe, $"\"{Path}\" \"{optFile}\"" )
        {
          // these two lines turn off windows open with dialog for python/R scripts
          UseShellExecute = false,
          CreateNoWindow = true,
          // 
          RedirectStandardOutput = true, // we need to redirect the console output of the report to our application
          RedirectStandardError = true,  // we also need to redirect the standard error so that we can log/report it
        };
      }
      // A null return makes the caller's Process.Start throw, and that exception is caught and
      // recorded there.
      return null;
    }

    /// <summary>
    /// Loads a single script description XML file
    /// </summary>
    /// <param name="reportName">The full path of the python/r script file OR the directory associated with the script OR found in the application reports directory (should have a matching .xml file)</param>
    /// <returns>A ReportScript description generated from this files .XML description else null if the
    /// report could not be loaded</returns>
    public static ReportScript LoadReportDetails( string reportName )
    {
      ReportScript report = null;

      string reportPathName = reportName;
      // Lookup order: the name as given, then the name under the reports directory, then with
      // ".py" added, then with ".R" added. A script is found when either the script or its ".xml"
      // description exists.
      if(!File.Exists( reportPathName ))
        reportPathName = Alphaleonis.Win32.Filesystem.Path.Combine( PurifierApiEnvironment.ReportsDirectory, reportName );
      if( !File.Exists( reportPathName ) && (File.Exists( reportPathName + ".py" ) || File.Exists( reportPathName + ".py.xml" ) ) )
        reportPathName += ".py";
      else if( !File.Exists( reportPathName ) && ( File.Exists( reportPathName + ".R" ) || File.Exists( reportPathName + ".R.xml" ) ) )
        reportPathName += ".R";
      if( File.Exists( reportPathName ) || File.Exists( reportPathName + ".xml" ) )
      {
        if( File.Exists( reportPathName + ".xml" ) )
        {
          try
          {
            // A parse failure is logged and leaves the report null. No exception reaches the
            // caller.
            report = ParseXMLFile( reportPathName + ".xml" );
          }
          catch( Exception ex )
          {
            PurifierApiEnvironment.LoggingMonitor.LogMessage( reportPathName + ".xml", ms_loggingmonitor.Source_e.SRC_PURIFIERDLL, ms_loggingmonitor.Level_e.LVL_CONFIG, 263068 );
            PurifierApiEnvironment.LoggingMonitor.LogException( ex, ms_loggingmonitor.Source_e.SRC_PURIFIERDLL, PurifierApiEnvironment.IsLogExceptionStackTrace );
          }
        }
      }

      // Path is only set when the script file itself exists. A description without a script gets a
      // null Path and cannot run.
      if( report != null && File.Exists( reportPathName ) )
      {
        report.Path = reportPathName;
      }

      return report;
    }


    /// <summary>
    /// Parses a Report Script description XML string into a ReportScript object
    /// </summary>
    /// <param name="reportXML">The Report Script XML string description</param>
    /// <returns>The loaded report script object</returns>
    public static ReportScript ParseXML( string reportXML )
    {
      XmlSchemaSet schemas = PurifierApiEnvironment.GetAvailableXMLSchema( "distiller_report_definition_1" );
      // Schema validation happens only when the schema is available. Otherwise the XML is parsed
      // without checks.
      if( schemas.Count > 0 )
      {
        XmlReaderSettings xmlSettings = new XmlReaderSettings();
        xmlSettings.ValidationType = ValidationType.Schema;
        xmlSettings.Schemas.Add( schemas );
        xmlSettings.Schemas.Compile();
        ErrorHandler eh = ErrorHandlerHelper.CreateErrorHandler();
        xmlSettings.ValidationEventHandler += new ValidationEventHandler( ( sender, e ) =>
        {
          ErrorCodes_e.ERR_XML_SCHEMA_VALIDATION_FAILED.LogMessage( ms_loggingmonitor.Source_e.SRC_PURIFIERDLL, e.Message, e.Exception.HResult );
          eh.addError( ErrorCodes_e.ERR_XML_SCHEMA_VALIDATION_FAILED, e.Message, e.Exception.HResult );
        } );
        using( XmlReader reader = XmlReader.Create( new System.IO.StringReader( reportXML ), xmlSettings ) )
        {
          var report = ParseXMLStream( reader );
          // Validation errors do not stop parsing. They are copied onto the returned report, so it
          // parses but isValid returns false.
          if( !eh.isValid() )
          {
            // Error indices in the handler start at 1.
            for( int i = 1; i <= eh.getNumberOfErrors(); i++ )
            {
              report.addError( (ErrorCodes_e) eh.getErrorNumber( i ), eh.getErrorString( i ) );
            }
            report.addError( ErrorCodes_e.ERR_REPORT_XML_INVALID, new object[] { report.Title } );
          }
          GC.KeepAlive( eh );
          return report;
        }
      }
      else
      {
        using( XmlReader reader = XmlReader.Create( new System.IO.StringReader( reportXML ) ) )
        {
          return ParseXMLStream( reader );
        }
      }
    }

    /// <summary>
    /// Parses a Report Script XML configuration file into a ReportScript object
    /// </summary>
    /// <param name="path">The Report Script XML file full path</param>
    /// <returns>The Loaded Report Script</returns>
    public static ReportScript ParseXMLFile( string path )
    {
      return ParseXML( File.ReadAllText( path ) );
    }

    /// <summary>
    /// Parses a Report Script XML configuration stream into a ReportScript object
    /// </summary>
    /// <param name="xmlReader">The Report Script XML configuration input stream</param>
    /// <returns>The Loaded Report Script</returns>
    public static ReportScript ParseXMLStream( XmlReader xmlReader )
    {
      // This is a single forward pass, and the elements depend on order. Pages, parameters,
      // options and repeats attach to the most recent page, parameter or repeat. So a WelcomeText,
      // HelpText, Option or Repeat before its parent Wizard or Page throws.
      var rs = new ReportScript();
      var inWizard = false;
      var inConfiguration = false;
      var inRepeat = false;
      while( xmlReader.Read() )
      {
        /*
        <DistillerReport majorVersion="2" minorVersion="0" title="Super Fancy Report">
        */
        if( xmlReader.Name.Equals( "DistillerReport" ) && xmlReader.IsStartElement() )
        {
          rs.Title = xmlReader.GetAttribute( "title" );
          rs.Grouping = xmlReader.GetAttribute( "grouping" ).IsNullOrWhiteSpace() ? string.Empty : xmlReader.GetAttribute( "grouping" );
          rs.IsProducesMultipleFiles = !xmlReader.GetAttribute( "producesMultipleFiles" ).IsNullOrWhiteSpace() && xmlReader.GetAttribute( "producesMultipleFiles" ).ToBool();
        }

        /*
        <Description>
          <!--the description of the distiller_report script as it appears during report selection.-->
        </Description>
        */
        else if( xmlReader.Name.Equals( "Description" ) && xmlReader.IsStartElement() )
        {
          // Reading once moves the reader to the child text node. An empty element or a
          // comment-only body gives that node's value instead of the text.
          xmlReader.Read();
          rs.Description = xmlReader.Value;
        }

        else if( xmlReader.Name.Equals( "Supports" ) && xmlReader.IsStartElement() )
        {
          rs.IsPrecursor = !xmlReader.GetAttribute( "precursor" ).IsNullOrWhiteSpace() && xmlReader.GetAttribute( "precursor" ).ToBool();
          rs.IsAverage = !xmlReader.GetAttribute( "average" ).IsNullOrWhiteSpace() && xmlReader.GetAttribute( "average" ).ToBool();
          rs.IsReplicate = !xmlReader.GetAttribute( "replicate" ).IsNullOrWhiteSpace() && xmlReader.GetAttribute( "replicate" ).ToBool();
          rs.IsReporter = !xmlReader.GetAttribute( "reporter" ).IsNullOrWhiteSpace() && xmlReader.GetAttribute( "reporter" ).ToBool();
          rs.IsMultiplex = !xmlReader.GetAttribute( "multiplex" ).IsNullOrWhiteSpace() && xmlReader.GetAttribute( "multiplex" ).ToBool();
          rs.IsMultipleSearches = !xmlReader.GetAttribute( "multipleSearches" ).IsNullOrWhiteSpace() && xmlReader.GetAttribute( "multipleSearches" ).ToBool();
          if( xmlReader.GetAttribute( "minNoRatios" ) != null )
          {
            rs.MinimumNoRatios = xmlReader.GetAttribute( "minNoRatios" ).ToInt( 0 );
          }
        }

        /*
          <Wizard 
          groupRatios="automatic | manual | none"
         manualGroupingMinRatiosPerGroup="1"
        >
        */
        else if( xmlReader.Name.Equals( "Wizard" ) )
        {
          if( xmlReader.IsStartElement() )
          {
            rs.Wizard = new ReportWizard();
            // Enum.Parse is case-sensitive and throws on an unknown groupRatios value. A missing
            // value means none.
            rs.Wizard.GroupRatios = xmlReader.GetAttribute( "groupRatios" ).IsNullOrWhiteSpace() ? RatioAnalysisGrouping_e.none : (RatioAnalysisGrouping_e) Enum.Parse( typeof( RatioAnalysisGrouping_e ), xmlReader.GetAttribute( "groupRatios" ) );
            if( rs.Wizard.GroupRatios == RatioAnalysisGrouping_e.manual )
            {
              // The minimum ratios per group is read only for manual grouping, and it defaults to
              // 1.
              rs.Wizard.MinRatiosPerGroup = xmlReader.GetAttribute( "manualGroupingMinRatiosPerGroup" ).IsNullOrWhiteSpace() ? 1 : xmlReader.GetAttribute( "manualGroupingMinRatiosPerGroup" ).ToInt( 1 );
            }
            inWizard = true;
          }
          else
            inWizard = false;
        }

        else if( xmlReader.Name.Equals( "ReportConfiguration" ) )
        {
          if( xmlReader.IsStartElement() )
          {
            rs.Configuration = new ReportConfiguration();
            inConfiguration = true;
          }
          else
            inConfiguration = false;
        }

        /* 
        <WelcomeText>
        <!-- the message displayed on the opening pag of the wizard -->
        </WelcomeText>

        */
        else if( xmlReader.Name.Equals( "WelcomeText" ) && xmlReader.IsStartElement() )
        {
          xmlReader.Read();
          rs.Wizard.WizardWelcomeText = xmlReader.Value;
        }


        /*
        <CompletionText>
        <!-- the message displayed on the final page of the wizard --> 
        </CompletionText>
        */
        else if( xmlReader.Name.Equals( "CompletionText" ) && xmlReader.IsStartElement() )
        {
          xmlReader.Read();
          rs.Wizard.WizardFinishedText = xmlReader.Value;
        }


        /*
        <Page title="Report Title"
        >
        */
        else if( xmlReader.Name.Equals( "Page" ) && xmlReader.IsStartElement() )
        {//allow empty titles
          var ps = new ReportInputsPage( rs ) { Title = xmlReader.GetAttribute( "title" ).IsNullOrWhiteSpace() ? string.Empty : xmlReader.GetAttribute( "title" ) };
          // Pages outside a Wizard are created but never added anywhere.
          if( inWizard )
            rs.Wizard.AddReportInputsPage( ps );
        }

        /*
          <HelpText>
          <!--an optionally multiline text block.-->
          </HelpText>
        */
        else if( xmlReader.Name.Equals( "HelpText" ) && xmlReader.IsStartElement() )
        {
          xmlReader.Read();
          var val = xmlReader.Value;
          if( !val.IsNullOrWhiteSpace() )
          {
            if( inWizard )
            {
              rs.Wizard[rs.Wizard.Count - 1].HelpText = val;
            }
          }
        }

        /*
        <SkipIf>
        <SkipIfParameter name="CollapseExtRppLevels" value="False"/>
        </SkipIf>
        */
        else if( xmlReader.Name.Equals( "SkipIf" ) && xmlReader.IsStartElement() )
        {
          if( inWizard )
            rs.Wizard[rs.Wizard.Count - 1].AddSkipIf();
        }

        else if( xmlReader.Name.Equals( "SkipIfParameter" ) && xmlReader.IsStartElement() )
        {
          var skipIfParam = new SkipIfParameter()
          {
            Name = xmlReader.GetAttribute( "name" ),
            Value = xmlReader.GetAttribute( "value" ),
          };
          if( inWizard )
            rs.Wizard[rs.Wizard.Count - 1].AddSkipParameter( skipIfParam );
        }

        /*
        <Parameter name="filterOption"
        label="Which ratios should be reported?"
        type="single"
        value=""    <!-- Any initial values this parameter has -->
        help="Ratio Filter Option Help >"
        required="yes"
        minValue="3"
        maxValue="42" 
        mapsTo=""
        fileFilter=""
        >
        */
        else if( xmlReader.Name.Equals( "Parameter" ) && xmlReader.IsStartElement() )
        {
          var parameterType = ReportInputParameter.ParameterTypes_e.text;
          // An unknown or missing type leaves Enum.TryParse at its default value rather than text.
          Enum.TryParse<ReportInputParameter.ParameterTypes_e>( xmlReader.GetAttribute( "type" ), out parameterType );
          // A parameter with no required attribute counts as required. A file parameter with no
          // filter gets "*.*". Min and max values apply only to numeric types.
          var newParam = new ReportInputParameter()
          {
            Name = xmlReader.GetAttribute( "name" ),
            Label = xmlReader.GetAttribute( "label" ),
            Value = xmlReader.GetAttribute( "value" ).IsNullOrWhiteSpace() ? string.Empty : xmlReader.GetAttribute( "value" ),
            Help = xmlReader.GetAttribute( "help" ).IsNullOrWhiteSpace() ? string.Empty : xmlReader.GetAttribute( "help" ),
            Type = parameterType,
            MapsTo = xmlReader.GetAttribute( "mapsTo" ).IsNullOrWhiteSpace() ? string.Empty : xmlReader.GetAttribute( "mapsTo" ),
            FileTypeFilter = parameterType != ReportInputParameter.ParameterTypes_e.file ? string.Empty : xmlReader.GetAttribute( "fileFilter" ).IsNullOrWhiteSpace() ? "*.*" : xmlReader.GetAttribute( "fileFilter" ),
            IsRequired = xmlReader.GetAttribute( "required" ).IsNullOrWhiteSpace() || xmlReader.GetAttribute( "required" ).ToBool(),
            MinValue = ( parameterType == ReportInputParameter.ParameterTypes_e.floatingPoint || parameterType == ReportInputParameter.ParameterTypes_e.integer ) && !xmlReader.GetAttribute( "minValue" ).IsNullOrWhiteSpace() ? (double?) xmlReader.GetAttribute( "minValue" ).ToNullableDouble() : null,
            MaxValue = ( parameterType == ReportInputParameter.ParameterTypes_e.floatingPoint || parameterType == ReportInputParameter.ParameterTypes_e.integer ) && !xmlReader.GetAttribute( "maxValue" ).IsNullOrWhiteSpace() ? (double?) xmlReader.GetAttribute( "maxValue" ).ToNullableDouble() : null,
          };

          if( inWizard )
          {
            // Inside a Repeat, the parameter belongs to the repeat, which is the last item on the
            // current page.
            if( inRepeat )
              ( rs.Wizard[rs.Wizard.Count - 1].PageParameters.Last() as ReportRepeat ).AddParameter( newParam );
            else
              rs.Wizard[rs.Wizard.Count - 1].AddParameter( newParam );
          }
          else if( inConfiguration )
            rs.Configuration.AddParameter( newParam );
        }

        /*
        <Option value="highestOften" />
        */
        else if( xmlReader.Name.Equals( "Option" ) && xmlReader.IsStartElement() )
        {
          var newOption = new ReportParameterOption()
          {
            Value = xmlReader.GetAttribute( "value" ),
            DisplayString = xmlReader.GetAttribute( "displayString" ).IsNullOrWhiteSpace() ? xmlReader.GetAttribute( "value" ) : xmlReader.GetAttribute( "displayString" ),
            IsSelected = !xmlReader.GetAttribute( "selected" ).IsNullOrWhiteSpace() && xmlReader.GetAttribute( "selected" ).ToBool(),
          };
          if( inWizard )
          {
            if( inRepeat )
              ( rs.Wizard[rs.Wizard.Count - 1].PageParameters.Last() as ReportRepeat ).RepeatXMLParameters.Last().AddOption( newOption );
            else
              rs.Wizard[rs.Wizard.Count - 1].Last().AddOption( newOption );
          }
        }

        /*
        <Repeat name="PeptideAnalysisRepeatParams" title="Peptide Analysis Repeat" count ="sizeof($peptideAnalysisGroup,$peptideAnalysisWithinGroup}">
        */
        else if( xmlReader.Name.Equals( "Repeat" ) )
        {
          if( xmlReader.IsStartElement() )
          {
            inRepeat = true;
            var reppage = new ReportRepeat( rs )
            {
              Name = xmlReader.GetAttribute( "name" ),
              RepeatCountValueString = xmlReader.GetAttribute( "count" ),
              Title = xmlReader.GetAttribute( "title" ).IsNullOrWhiteSpace() ? string.Empty : xmlReader.GetAttribute( "title" ),
            };
            rs.Wizard[rs.Wizard.Count - 1].AddRepeat( reppage );
          }
          else
            inRepeat = false;
        }

        /* 
        <AutoGenerateOptions>computeQuantArithmeticMeans | computeGeometricArithmeticMeans | computeQuantRMSError | computeGeometricRMSError </AutoGenerateOptions>
        */
        else if( xmlReader.Name.Equals( "AutoGenerateOptions" ) && xmlReader.IsStartElement() )
        {
          xmlReader.Read();
          var val = xmlReader.Value;
          if( !val.IsNullOrWhiteSpace() )
          {
            var valAsEnum = ReportInputParameter.AutoGenerateOptions_e.none;
            // A token that does not parse is treated as none, which adds no bits.
            Enum.TryParse<ReportInputParameter.AutoGenerateOptions_e>( val, out valAsEnum );
            if( inRepeat )
              ( rs.Wizard[rs.Wizard.Count - 1].PageParameters.Last() as ReportRepeat ).RepeatXMLParameters.Last().AutoGenerateOptions |= (uint) valAsEnum;
            else
              rs.Wizard[rs.Wizard.Count - 1].Last().AutoGenerateOptions |= (uint) valAsEnum;
          }
        }
      }
      return rs;
    }

    /// <summary>
    /// Only .xml descriptions drive discovery. Installed reports load before user reports, each
    /// sorted by path. A valid description with no script file next to it is always dropped, and
    /// invalid ones are kept only when excludeInvalidScripts is false. With RemoveDuplicateNames, a script
    /// whose file name is already listed (the same report in both folders) is listed once, as installed.
    /// </summary>
    public static List<ReportScript> GetAllReportScripts( bool excludeInvalidScripts = true, bool RemoveDuplicateNames = false )
    {
      var reportScripts = new List<ReportScript>();
      IOrderedEnumerable<string> knownReports = null, userReports = null;
      if( Directory.Exists( PurifierApiEnvironment.ReportsDirectory ) )
      {
        knownReports = Directory.EnumerateFiles( PurifierApiEnvironment.ReportsDirectory ).Where( ( file ) => file.ToLower().EndsWith( ".py" ) || file.ToLower().EndsWith( ".py.xml" ) || file.ToLower().EndsWith( ".r" ) || file.ToLower().EndsWith( ".r.xml" ) ).OrderBy( ( file ) => file );
      }
      if( Directory.Exists( PurifierApiEnvironment.UserReportsDirectory ) )
      {
        userReports = Directory.EnumerateFiles( PurifierApiEnvironment.UserReportsDirectory ).Where( ( file ) => file.ToLower().EndsWith( ".py" ) || file.ToLower().EndsWith( ".py.xml" ) || file.ToLower().EndsWith( ".r" ) || file.ToLower().EndsWith( ".r.xml" ) ).OrderBy( ( file ) => file );
      }
      for( int i = 0; i < 2; i++ )
      {
        var files = i == 0 ? knownReports : userReports;
        if( files != null )
        {
          foreach( string filePath in files )
          {
            if( filePath.ToLower().EndsWith( ".xml" ) )
            {
              // Replace removes every ".xml" in the path, including any inside directory names.
              var report = ReportScript.LoadReportDetails( filePath.Replace( ".xml", "" ) );
              if( report != null && report.isValid() && File.Exists( filePath.Replace( ".xml", "" ) ) )
              {
                // Whether a report is a user script comes from the directory it was found in,
                // compared by reference to the enumerable.
                if( files == userReports )
                  report.IsUserScript = true;
                else
                  report.IsUserScript = false;

                if( PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet( ms_loggingmonitor.Level_e.LVL_DETAIL, ms_loggingmonitor.Source_e.SRC_PURIFIERDLL ) )
                  ErrorCodes_e.DB3_REPORTSCIPT_DETAILS.LogMessage( ms_loggingmonitor.Source_e.SRC_PURIFIERDLL, report.Path, report.Title );
                reportScripts.Add( report );
              }
              else if( report != null && !report.isValid() && !excludeInvalidScripts )
              {
                reportScripts.Add( report );
              }
            }
          }
        }
      }
      if( RemoveDuplicateNames )
        return reportScripts.GroupBy( ( report ) => System.IO.Path.GetFileName( report.Path ), StringComparer.OrdinalIgnoreCase ).Select( ( names ) => names.First() ).ToList();
      return reportScripts;
    }

    public void setLoggingMonitor( ms_loggingmonitor monitor )
    {
      errorHandler_.setLoggingMonitor( monitor );
    }

    public ms_loggingmonitor getLoggingMonitor()
    {
      return errorHandler_.getLoggingMonitor();
    }

    public bool isValid()
    {
      return errorHandler_.isValid();
    }

    public int getLastError()
    {
      return errorHandler_.getLastError();
    }

    public string getLastErrorString()
    {
      return errorHandler_.getLastErrorString();
    }

    public int getNumberOfErrors()
    {
      return errorHandler_.getNumberOfErrors();
    }

    public ms_loggingmonitor.Level_e getErrorSeverity( int num = -1 )
    {
      return errorHandler_.getErrorSeverity( num );
    }

    public void clearAllErrors()
    {
      errorHandler_.clearAllErrors();
    }

    public int getErrorNumber( int num = -1 )
    {
      return errorHandler_.getErrorNumber( num );
    }

    public string getErrorString( int num = -1 )
    {
      return errorHandler_.getErrorString( num );
    }

    public bool isCombineRepeats()
    {
      return errorHandler_.isCombineRepeats();
    }

    public void setCombineRepeats( bool flag )
    {
      errorHandler_.setCombineRepeats( flag );
    }

    public void addError( ErrorCodes_e ec, params object[] substitutions )
    {
      errorHandler_.addError( ec, substitutions );
    }

    public void addError( ErrorCodes_e ec, string message )
    {
      errorHandler_.addError( ec, message );
    }

    public void mdro_OnLogMessage( mdroapi.mdroLogLevel_e eSeverity, int lMsgId, string sMessage, int lContextId )
    {
      errorHandler_.mdro_OnLogMessage( eSeverity, lMsgId, sMessage, lContextId );
    }
  }
}
