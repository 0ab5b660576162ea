/*
 * Reads the header fields of one sample from a raw data source and keeps them as rows in this
 * observable collection. The source is given either directly, as a file, format and sample index,
 * or through an MDRO project file whose first data source spec names the raw file, format and
 * selected sample. A CollectionChanged handler copies every added or removed row into a
 * BindingSource, so bound controls follow the collection. A second BindingSource, Samples, lists
 * sample names as "(index)name". Load, UpdateSelectedSample and CopyFields clear the rows before
 * refilling them, and COM failures during loading go to the ErrorHandler instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using quasanix.purifier_api.errors;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api
{
    /// <summary>
    /// Each row is one header field name with its value; the collection itself is the source of
    /// truth and headerBindingSource_ is kept in step with it by the change handler.
    /// </summary>
    public class PurifierDataSourceHeader : ObservableCollection<DataSourceHeaderRow>, IDisposable
    {
        /// <summary>
        /// Set by Dispose(true); UpdateSelectedSample, CopyFields, the field filler and the change
        /// handler check it and skip their work once it is true.
        /// </summary>
        private bool disposed_;
        private BindingSource headerBindingSource_;
        private ErrorHandlerImpl errorHandler_;

        /// <summary>
        /// Remembered so UpdateSelectedSample can re-read another sample from the same raw file;
        /// the project overload of Load sets it to the project path, but the inner Load then
        /// overwrites it with the raw file path.
        /// </summary>
        private string filename_;

        public BindingSource BindingSource
        {
            get { return this.headerBindingSource_; }
        }
        public BindingSource Samples { get; private set; }
        public List<string> SampleNames { get; private set; }
        /// <summary>
        /// Created lazily on first access, so it is never null even after Dispose has dropped the
        /// previous instance.
        /// </summary>
        public ErrorHandler ErrorHandler
        {
            get
            {
                if (errorHandler_ == null)
                {
                    errorHandler_ = new ErrorHandlerImpl();
                }
                return errorHandler_;
            }
        }

        /// <summary>
        /// Each value is turned into the row's field string through GetFieldName, which is how
        /// GetFieldValue and IsFieldPresent find rows.
        /// </summary>
        public enum FieldNames_e
        {
            SampleName,
            InstrumentMethod,
            Instrument,
            SampleID,
            Operator,
            Version,
            CreationDate,
            Comment
        }


        public PurifierDataSourceHeader()
        {
            headerBindingSource_ = new BindingSource();
            Samples = new BindingSource();
            SampleNames = new List<string>();

            // Subscribed here so that every row added from now on also appears in BindingSource.
            this.CollectionChanged += DataSourceHeader_CollectionChanged;
        }

        /// <summary>
        /// Returns the format of the project's first data source spec as an int, or null when the
        /// file is not a project file, the project does not open, or any exception occurs. The open
        /// and read run on a worker task that is awaited, and the project is closed in finally with
        /// close errors ignored.
        /// </summary>
        public static async Task<int?> GetRovRawFileFormat(string rovFile)
        {
            if (ProjectManager.IsProjectFile(rovFile, null))
            {
                mdroapi.MDROProject mdroProject = null;
                try
                {
                    mdroapi.mdroDataSourceFormat_e? format = null;
                    await Task.Factory.StartNew(() =>
                    {
                        mdroapi.MDROProjectManager projectManager = settings.MdroEnvironment.GetMdroEnvironment().CreateMDROProjectManager();
                        mdroProject = projectManager.Open(rovFile, 1);

                        if (mdroProject.IsOpen)
                        {
                            // The spec collection is indexed from 1, so index 1 is the first spec.
                            var dss = mdroProject.DataSourceSpecColln[1];
                            format = dss.Format;
                        }
                    });

                    if (format != null)
                    {
                        return (int)format;
                    }
                }
                catch (Exception) { }
                finally
                {
                    if (mdroProject != null)
                    {
                        try
                        {
                            mdroProject.Close();
                        }
                        catch { }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Opens the project, picks the raw file path, and delegates to the overload that reads the
        /// raw file, passing the spec's format and selected sample index.
        /// </summary>
        public bool Load(string rovFile, bool updateSamples = true)
        {
            ErrorHandler.clearAllErrors();

            this.filename_ = rovFile;

            this.Clear();
            this.BindingSource.Clear();
            if (updateSamples)
            {
                this.Samples.Clear();
            }

            mdroapi.MDROProject mdroProject = null;
            try
            {
                bool loaded = true;
                mdroapi.MDROProjectManager projectManager = settings.MdroEnvironment.GetMdroEnvironment().CreateMDROProjectManager();
                mdroProject = projectManager.Open(rovFile, 1);

                if (mdroProject.IsOpen)
                {
                    mdroapi.DataSourceSpecCollection dataSourceSpecColln = mdroProject.DataSourceSpecColln;

                    mdroapi.DataSourceSpec dss = dataSourceSpecColln[1];

                    string filePath = dss.ActivePath;
                    // CheckRawFilePath runs on a worker task and the caller blocks until it
                    // finishes; the result comes back through the lockable value. When it returns
                    // true, Path replaces ActivePath.
                    Utils.LockableValue<Boolean> foundPath = new Utils.LockableValue<bool>(false);
                    Task.Factory.StartNew(() =>
                    {
                        foundPath.Value = dss.CheckRawFilePath(mdroProject, false);
                    }).WaitForCompleted();
                    if (foundPath.Value)
                    {
                        filePath = dss.Path;
                    }

                    loaded = this.Load(filePath, dss.Sample, dss.Format, updateSamples);

                    // Samples.DataSource is the same list object as SampleNames, set by the inner
                    // Load, so clearing it here also shrinks SampleNames. dss.Sample is 1-based:
                    // for Sample 3 the kept entry is sampleNames[2], "(3)name".
                    if (loaded && updateSamples)
                    {
                        //clear the sample names, but keep the selected one
                        var sampleNames = this.Samples.DataSource as List<string>;
                        var selectedSample = sampleNames[dss.Sample - 1];
                        sampleNames.Clear();
                        sampleNames.Add(selectedSample);
                        this.Samples.DataSource = sampleNames;
                    }
                }

                // Closed and set to null on success so the finally block does not close it a
                // second time.
                mdroProject.Close();
                mdroProject = null;

                return loaded;
            }
            catch (COMException comEx)
            {
                // Two errors are recorded: the converted exception's message and the raw COM
                // message, with one known wording replaced.
                var purifierEx = comEx.ToPurifierException();
                this.ErrorHandler.addError(purifierEx.ErrorCode, purifierEx.Message);

                string message = comEx.Message;
                if (message.Equals("This file does not appear to be a MDRO project file."))
                {
                    message = "This file does not appear to be an MDRO project file.";
                }
                this.ErrorHandler.addError(purifierEx.ErrorCode, message);
            }
            finally
            {
                if (mdroProject != null)
                {
                    mdroProject.Close();
                }
            }

            // Reached only after a COMException; other exception types pass to the caller.
            return false;
        }

        public bool Load(string filename, int sampleIndex, mdroapi.mdroDataSourceFormat_e format, bool updateSamples = true)
        {
            ErrorHandler.clearAllErrors();

            this.filename_ = filename;

            try
            {
                this.Clear();
                this.BindingSource.Clear();
                if (updateSamples)
                {
                    this.Samples.Clear();
                    this.SampleNames = new List<string>();
                }

                mdroapi.DataSourceCollection dataSourceCollection = settings.MdroEnvironment.GetMdroEnvironment().CreateMDRODataSourceCollection();
                try
                {
                    // With updateSamples the loop visits every sample from 1 to the count to build
                    // the name list and fills fields only for sampleIndex; without it the loop
                    // runs once, for sampleIndex alone. Example: count 4, sampleIndex 2 gives
                    // names "(1)…" to "(4)…" and rows from sample 2. An index outside 1..count
                    // adds no rows, yet true is still returned.
                    int maxSampleIndex = updateSamples ? dataSourceCollection.GetSampleCount(format, filename) : sampleIndex;
                    for (int i = updateSamples ? 1 : sampleIndex; i <= maxSampleIndex; i++)
                    {
                        mdroapi.IDataSourceHeader header = dataSourceCollection.GetSampleInfo(format, filename, i);
                        if (updateSamples)
                        {
                            this.SampleNames.Add(string.Format("({0}){1}", i, header.SampleName));
                        }
                        if (i == sampleIndex)
                        {
                            updateFields(header);
                        }
                        header = null;
                    }

                    // SampleNames was replaced with a new list above, so with updateSamples the
                    // binding is pointed at the new list.
                    if (updateSamples && this.Samples.DataSource != this.SampleNames)
                    {
                        this.Samples.DataSource = this.SampleNames;
                    }
                }
                finally
                {
                    // In finally so the collection's files are closed even when GetSampleInfo
                    // throws.
                    dataSourceCollection.CloseAll();
                }

                return true;
            }
            catch (COMException comEx)
            {
                var purifierEx = comEx.ToPurifierException();
                this.ErrorHandler.addError(purifierEx.ErrorCode, purifierEx.Message);
                this.ErrorHandler.addError(purifierEx.ErrorCode, comEx.Message);
            }

            return false;
        }

        /// <summary>
        /// Re-reads only the field rows for another sample of filename_, leaving the sample name
        /// list as it is; both COM and other exceptions are recorded in ErrorHandler instead of
        /// thrown.
        /// </summary>
        public void UpdateSelectedSample(int sampleIndex, mdroapi.mdroDataSourceFormat_e format)
        {
            try
            {
                if (!this.disposed_)
                {
                    // A COMException raised while clearing is ignored so the reload still goes
                    // ahead.
                    try
                    {
                        this.BindingSource.Clear();
                        this.Clear();
                    }
                    catch (COMException) { }

                    mdroapi.DataSourceCollection dataSourceCollection = settings.MdroEnvironment.GetMdroEnvironment().CreateMDRODataSourceCollection();
                    try
                    {
                        mdroapi.IDataSourceHeader header = dataSourceCollection.GetSampleInfo(format, this.filename_, sampleIndex);
                        updateFields(header);
                        header = null;
                    }
                    finally
                    {
                        dataSourceCollection.CloseAll();
                    }
                }
            }
            catch (COMException e)
            {
                var purifierEx = e.ToPurifierException();
                this.ErrorHandler.addError(purifierEx.ErrorCode, purifierEx.Message);
            }
            catch (Exception e)
            {
                var purifierEx = e.ToPurifierException();
                this.ErrorHandler.addError(purifierEx.ErrorCode, purifierEx.Message);
            }
        }

        /// <summary>
        /// Copies the file name, the sample names into a fresh list, and new row objects with the
        /// same field and value, so the two headers share no row instances. The source's errors are
        /// not copied; this header's errors are cleared.
        /// </summary>
        public void CopyFields(PurifierDataSourceHeader source)
        {
            if (!this.disposed_)
            {
                this.ErrorHandler.clearAllErrors();

                this.filename_ = source.filename_;

                this.Clear();
                this.BindingSource.Clear();
                this.Samples.Clear();
                this.SampleNames = new List<string>();

                foreach (var name in source.SampleNames)
                {
                    this.SampleNames.Add(name);
                }
                if (this.Samples.DataSource != this.SampleNames)
                {
                    this.Samples.DataSource = this.SampleNames;
                }

                foreach (DataSourceHeaderRow row in source)
                {
                    this.Add(new DataSourceHeaderRow(row.Field, row.Value));
                }
            }
        }

        /// <summary>
        /// Returns the value of the first row whose field name matches, or null when no row does.
        /// </summary>
        public object GetFieldValue(FieldNames_e field)
        {
            return this.Where(row => row.Field == field.GetFieldName())
                       .Select(row => row.Value)
                       .FirstOrDefault();
        }

        /// <summary>
        /// Falls back to default(T) when the field is absent or holds another type; for example,
        /// asking for int when the value is a string gives 0.
        /// </summary>
        public T GetFieldValue<T>(FieldNames_e field)
        {
            var value = GetFieldValue(field);
            return value != null && value is T ? (T)value : default(T);
        }

        public bool IsFieldPresent(FieldNames_e field)
        {
            return this.Any(row => row.Field == field.GetFieldName());
        }

        /// <summary>
        /// Adds the eight standard fields in a fixed order, then, for headers that also implement
        /// IDataSourceHeader2, one row for each key/value pair in the extended info.
        /// </summary>
        private void updateFields(mdroapi.IDataSourceHeader header)
        {
            if (!this.disposed_)
            {
                this.Add(new DataSourceHeaderRow(FieldNames_e.Comment.GetFieldName(), header.Comment));
                this.Add(new DataSourceHeaderRow(FieldNames_e.CreationDate.GetFieldName(), header.CreationDate));
                this.Add(new DataSourceHeaderRow(FieldNames_e.Instrument.GetFieldName(), header.Instrument));
                this.Add(new DataSourceHeaderRow(FieldNames_e.InstrumentMethod.GetFieldName(), header.InstrumentMethod));
                this.Add(new DataSourceHeaderRow(FieldNames_e.Operator.GetFieldName(), header.Operator));
                this.Add(new DataSourceHeaderRow(FieldNames_e.SampleID.GetFieldName(), header.SampleId));
                this.Add(new DataSourceHeaderRow(FieldNames_e.SampleName.GetFieldName(), header.SampleName));
                this.Add(new DataSourceHeaderRow(FieldNames_e.Version.GetFieldName(), header.Version));

                if (header is mdroapi.IDataSourceHeader2)
                {
                    var extendedProps = (header as mdroapi.IDataSourceHeader2).ExtendedInfo;

                    if (extendedProps != null && extendedProps is object[,])
                    {
                        object[,] extendedInfo = extendedProps as object[,];
                        string key = string.Empty;
                        object value = string.Empty;
                        int elemToRead = 0;

                        // foreach over a two-dimensional array goes in row-major order, so an
                        // array of shape [n,2] yields key, value, key, value. Elements are taken
                        // two at a time, both stored as strings, and a trailing unpaired element
                        // adds no row.
                        foreach (object elem in extendedInfo)
                        {
                            if (elemToRead == 0)
                            {
                                key = elem.ToString();
                            }
                            else if(elemToRead == 1)
                            {
                                value = elem.ToString();
                            }
                            elemToRead++;

                            if (elemToRead == 2)
                            {
                                this.Add(new DataSourceHeaderRow(key, value));
                                elemToRead = 0;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors added and removed rows into BindingSource so controls bound to it see the same
        /// rows as the collection.
        /// </summary>
        private void DataSourceHeader_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!this.disposed_)
            {
                try
                {
                    var removed = e.OldItems;
                    if (removed != null)
                    {
                        foreach (var item in removed)
                        {
                            this.BindingSource.Remove(item);
                        }
                    }

                    var added = e.NewItems;
                    if (added != null)
                    {
                        foreach (var item in added)
                        {
                            this.BindingSource.Add(item);
                        }
                    }

                    // Clear raises a Reset event with no OldItems, so the loops above remove
                    // nothing; this step empties the mirror in that case.
                    if (this.Count == 0 && this.BindingSource.Count != 0)
                    {
                        this.BindingSource.Clear();
                    }
                }
                catch (NullReferenceException) { }
            }
        }

        /// <summary>
        /// Dispose(true) runs only on the first call; later calls change nothing.
        /// </summary>
        public void Dispose()
        {
            if (!disposed_)
            {
                Dispose(true);
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes and drops both binding sources and the error handler; the rows remain in the
        /// collection. A later ErrorHandler access builds a new handler.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                disposed_ = true;

                if (this.headerBindingSource_ != null)
                {
                    this.headerBindingSource_.Dispose();
                    this.headerBindingSource_ = null;
                }

                if (this.Samples != null)
                {
                    this.Samples.Dispose();
                    this.Samples = null;
                }

                if (this.errorHandler_ != null)
                {
                    this.errorHandler_ = null;
                }
            }
        }
    }

    /// <summary>
    /// A single header entry; setting Field or Value raises PropertyChanged so bound views refresh.
    /// </summary>
    public class DataSourceHeaderRow : INotifyPropertyChanged
    {
        private string field_;
        private object value_;

        public string Field
        {
            get { return field_; }
            set { field_ = value; RaisePropertyChanged("Field"); }
        }
        /// <summary>
        /// Field passed through ToResourceMessage, computed on each read and with no change event
        /// of its own.
        /// </summary>
        public string DisplayField
        {
            get { return field_.ToResourceMessage(); }
        }
        public object Value
        {
            get { return value_; }
            set { value_ = value; RaisePropertyChanged("Value"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Goes through the property setters, so PropertyChanged is raised, but nothing can be
        /// subscribed yet.
        /// </summary>
        public DataSourceHeaderRow(string field, object val)
        {
            Field = field;
            Value = val;
        }
    }
}
