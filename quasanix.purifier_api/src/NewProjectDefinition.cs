using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PurifierApiExtensionMethods;
using System.Linq;

using quasanix.purifier_api.internalclasses;
using mdroapi;
using quasanix.msparser;
using Alphaleonis.Win32.Filesystem;

namespace quasanix.purifier_api
{

    /// <summary>
    /// An IEnumerable which defines the input files for
    /// Project creation.
    /// 
    /// If PrimaryProjectIndex is not set, the first
    /// .rov file encountered in the list of files is used.
    /// </summary>
    public class NewProjectDefinition : System.Collections.Generic.IEnumerable<IProjectFileDefinition>
    {
        // Class fields
        private List<IProjectFileDefinition> files_;
        private bool independent_;
        private int primaryProjectIndex_;

        private String optFilePath_;
        private ProcessingOptions procOpts_;

        /// <summary>
        /// If .rov files are added to the list of project files,
        /// this value is the (1-based) index of the project file to use to
        /// obtain project settings.
        /// 
        /// Default value is 0.
        /// 
        /// </summary>
        public int PrimaryProjectIndex
        {
            get
            {
                // 0 is returned whenever there are no projects, even if an index was set earlier.
                if (AnyProjects)
                {
                    // The first .rov file is picked and cached 1-based, so a .rov file at list
                    // position 2 gives 3; if none matches the result stays 0.
                    if (primaryProjectIndex_ == 0)
                    {
                        // 0 is invalid, and is assigned as the default value, so just pick the first project...
                        for (int i = 0; i < Count; i++)
                        {
                            if (this[i].IsRovProjectFile)
                            {
                                primaryProjectIndex_ = i + 1;
                                break;
                            }
                        }
                    }
                    return primaryProjectIndex_;
                }
                return 0;
            }
            set
            {
                // Values outside 1..Count are ignored silently, leaving the previous index.
                if (value > 0 && value <= Count)
                {
                    primaryProjectIndex_ = value;
                }
            }
        }

        /// <summary>
        /// Path to an xml schema file used for Mzid(.mzid/.mzid.gz) input files.
        /// </summary>
        public String XmlSchemaPath { get; set; }

        /// <summary>
        /// If value is set, the project file will be opened and the processing options
        /// found in that file will be used.
        /// 
        /// If the field value has not been set or the value is set
        /// to null, then the ProcessingOptionsPath will be checked to see if a non-empty,non-null value is set.
        /// </summary>
        public String RovFileForSettingsPath { get; set; }

        /// <summary>
        /// Used to relay path of Options(.opt) file to be used
        /// as processing options for project creation.
        /// </summary>
        public String ProcessingOptionsPath
        {
            get
            {
                return optFilePath_;
            }
            set
            {
                if (optFilePath_ != value)
                {
                    optFilePath_ = value;
                }
            }
        }

        /// <summary>
        /// A .rov file will override any Options(.opt) files if set.
        /// The .opt file is regarded as a backup for quantiation 
        /// settings.
        /// </summary>
        public ProcessingOptions ProcessingOptions
        {
            get
            {
                if (procOpts_ == null)
                {
                    // The .rov settings take priority; if loading fails with a COM error, the .opt
                    // path is tried instead.
                    if (!(RovFileForSettingsPath).IsNullOrWhiteSpace() && ProjectManager.IsProjectFile(RovFileForSettingsPath, null))
                    {
                        try
                        {
                            procOpts_ = ProjectManager.LoadProjectProcessingOptions(RovFileForSettingsPath);
                        }
                        catch (COMException cexception)
                        {
                            PurifierApiEnvironment.LoggingMonitor.LogException(cexception, ms_loggingmonitor.Source_e.SCRAM_QUANT, PurifierApiEnvironment.IsLogExceptionStackTrace);
                            procOpts_ = null;
                        }
                    }
                    // The loaded options are cached, so later changes to either path have no
                    // effect until they are cleared.
                    if (procOpts_ == null && !(ProcessingOptionsPath).IsNullOrWhiteSpace())
                    {
                        procOpts_ = new ProcessingOptions();
                        procOpts_.LoadFromFile(optFilePath_);                      
                        // Ion mobility grouping tolerance is ensured to be 0.026 for options read
                        // from .opt files.
                        procOpts_.EnsureIonMobilityGroupingTol(0.026);
                    }
                }
                return procOpts_;
            }
            private set
            {
                // Any different value only clears the cache, so it is reloaded from the paths on
                // next access.
                if (procOpts_ != value)
                {
                    procOpts_ = null;
                }
            }
        }

        /// <summary>
        /// Determines whether the resulting project
        /// consists only of the files contained in this list.
        /// 
        /// If fewer than 2 files are added, this setting
        /// is ignored and <code>false</code> is returned.
        /// 
        /// Default value: false.
        /// </summary>
        public bool Independent
        {
            get
            {
                // With fewer than 2 files this is always false, whatever was set.
                if (files_.Count < 2)
                {
                    return false;
                }
                return independent_;
            }
            set
            {
                independent_ = value;
            }
        }


        /// <summary>
        /// Path to a project file(*.rov) to
        /// use when a new project is to be
        /// created - (merged) with other files.
        /// 
        /// Default value: null(for a new project).
        /// </summary>
        public String ProjectFilename { get; set; }

        /// <summary>
        /// A log monitor object initialized by the caller; 
        /// not set by this class.
        /// </summary>
        public CompositeMonitor Monitor { get; set; }

        /// <summary>
        /// Gets the number of input files requested for a project creation
        /// that has been added to this list.
        /// </summary>
        public int Count
        {
            get
            {
                return files_.Count;
            }
        }

        /// <summary>
        /// Gets the file info object found at the input index(0-based).
        /// </summary>
        /// <param name="index">0-based index into list of project files.</param>
        public IProjectFileDefinition this[int index]
        {
            get
            {
                return files_[index];
            }
        }
      
        /// <summary>
        /// Returns true if any defined input file has a sample index.
        /// </summary>
        public bool AnySampleIndexes
        {
            get
            {
                foreach (IProjectFileDefinition info in this)
                {
                    if (info.SampleIndex != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns false if Independent is false; otherwise
        /// returns true if at least one project file(.rov)
        /// is in the list.
        /// </summary>
        public bool AnyProjects
        {
            get
            {
                // As Independent is false by default
                // only return true when the caller
                // wants to create the project to use 
                // only the input files.
                if (!Independent)
                {
                    return false;
                }

                // Only .rov files count; other file types do not make this true.
                return this.Where(f => f.IsRovProjectFile).Count() > 0;
               
            }
        }

        public NewProjectDefinition()
        {
            files_ = new List<IProjectFileDefinition>();
        }

        /// <summary>
        /// Appends a new input file to the end of the
        /// input list; if it is already contained in the list, 
        /// it will not be added again.
        /// </summary>
        /// <param name="definition">IProjectFileDefinition instance</param>
        public void Add(IProjectFileDefinition definition)
        {
            // Duplicates are detected by the definition's Equals, which is reference equality
            // unless it is overridden.
            if (!files_.Contains(definition))
            {
                files_.Add(definition);
            }
        }

        /// <summary>
        /// Gets an enumerator to iterate through the file objects contained
        /// in this instance.
        /// </summary>
        /// <returns>An enumerator that iterates through all the file info objects contained in this instance.</returns>
        public System.Collections.Generic.IEnumerator<IProjectFileDefinition>
            GetEnumerator()
        {
            return files_.GetEnumerator();
        }

        /// <summary>
        /// Gets an enumerator to iterate through the file objects contained
        /// in this instance.
        /// </summary>
        /// <returns>An enumerator that iterates through all the file info objects contained in this instance.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return files_.GetEnumerator();
        }
    }


    /// <summary>
    /// Defines an input file of a new project.
    /// </summary>
    internal class ProjectFileDefinitionImpl : IProjectFileDefinition
    {
        /// <summary>
        /// True if the Path field references a project file.
        /// </summary>
        public Boolean IsRovProjectFile { get; internal set; }

        public mdroDataSourceFormat_e DataSourceFormat { get; internal set; }

        /// <summary>
        /// Full path to a file.
        /// </summary>
        public String Path { get; internal set; }

        /// <summary>
        /// The sample number to assign to the file represented by this instance.
        /// </summary>
        public int? SampleIndex { get; internal set; }
    }
}
