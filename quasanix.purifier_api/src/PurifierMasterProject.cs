namespace quasanix.purifier_api
{
  using System;
  using System.ComponentModel;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text;

  using System.Xml;
  using quasanix.msparser;
  using PurifierApiExtensionMethods;

  using System.Diagnostics.CodeAnalysis;
  using purifier_api.internalclasses;


  /// <summary>
  /// Wraps the parser's master project and keeps its own 1-based lists of sub-projects and
  /// searches, so the getters below read these lists rather than the base object's state.
  /// </summary>
  public class PurifierMasterProject : ms_distiller_master_project, INotifyPropertyChanged
  {
    #region members

    /// <summary>
    /// The purifier subprojects.
    /// </summary>
    private List<ms_distiller_sub_project> subprojects_;

    /// <summary>
    /// The purifier master searches.
    /// </summary>
    private List<ms_distiller_master_search> searches_;

    /// <summary>
    /// Guards the sub-project and search lists and current_ during adds, inserts, removals and id
    /// assignment; the getters and Dispose read the lists without taking it.
    /// </summary>
    private object lock_;

    private string projectPath_;

    public string ProjectPath
    {
      get { return projectPath_; }
      // Raising the change lets every listening PurifierSubproject recompute its relative paths
      // against the new master project location.
      internal set {
        projectPath_ = value;
        RaisePropertyChanged("ProjectPath");
      }
    }
    #endregion

    /// <summary>
    /// Written to and read from the "current" attribute; SetCurrent accepts 0 to
    /// getNumSubprojects(), so 0 is a valid value.
    /// </summary>
    private int current_ = 1;


    /// <summary>
    /// Initializes a new instance of the <see cref="PurifierMasterProject"/> class.
    /// </summary>
    public PurifierMasterProject() { lock_ = new Object(); }
    #region public methods

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <seealso cref="M:quasanix.msparser.ms_distiller_master_project.Dispose">
    /// </seealso>
    public override void Dispose()
    {
      // The base object is released before our own sub-projects and searches are disposed and the
      // lists nulled, after which both counts report 0.
      base.Dispose();
      dispose(true);
    }

    /// <summary>
    /// The dispose.
    /// </summary>
    /// <param name="dispose">
    /// The dispose.
    /// </param>
    private void dispose(bool dispose)
    {
      if (dispose)
      {
        if (subprojects_ != null)
        {
          foreach (ms_distiller_sub_project subproj in subprojects_)
            subproj.Dispose();
          subprojects_ = null;
        }

        if (searches_ != null)
        {
          foreach (ms_distiller_master_search search in searches_)
            search.Dispose();
          searches_ = null;
        }
      }
    }

    /// <summary>
    /// Checks if the instance has any searches.
    /// </summary>
    /// <returns> This returns an integer equal to the number of searches of the master project. </returns>
    public override int getNumSearches()
    {
      return (searches_ != null) ? searches_.Count : 0;
    }

    /// <summary>
    /// Counts only PurifierMasterSearch entries not flagged IsDelete; these are the searches
    /// GenerateXML writes, so this number goes into the Searches "count" attribute.
    /// </summary>
    public int getNumActiveSearches()
    {
      if (getNumSearches() > 0)
      {
          return searches_.Where(s => s is PurifierMasterSearch)
                          .Where(s => !(s as PurifierMasterSearch).IsDelete)
                          .Count();
      }
      return 0;
    }

    /// <summary>
    /// Checks if the instance has any valid or invalid sub-projects.
    /// </summary>
    /// <returns> This returns an integer equal to the number of sub-projects of the master project. </returns>
    public override int getNumSubprojects() { return (subprojects_ != null) ? subprojects_.Count : 0; }

    /// <summary>
    /// The get sub-project of the current instance by specifying an index or zero-based sequence of the specified sub-project stored in the master project instance.
    /// </summary>
    /// <param name="index">
    /// The index.
    /// </param>
    /// <returns>
    /// This returns a <see cref="PurifierSubproject"/>. If the project instance does not have any sub-project or index is out-of-range, it returns an invalid sub-project (an empty one).
    /// </returns>
    public override ms_distiller_sub_project getSubproject(int index)
    {
      // Indexes are 1-based: index 1 maps to subprojects_[0]. Out-of-range values return a fresh
      // empty sub-project instead of throwing.
      if (index < 1 || index > getNumSubprojects())
      {
        return new ms_distiller_sub_project();
      }

      return subprojects_[index - 1];
    }

    /// <summary>
    /// Checks if the purifier master project has a specified master search.
    /// </summary>
    /// <param name="index">
    /// The index of the mast search.
    /// </param>
    /// <returns>
    /// This returns a <see cref="PurifierMasterSearch"/>. It will return an invalid search (an empty one) if index is out of range.
    /// </returns>
    public override ms_distiller_master_search getSearch(int index)
    {
      // Same 1-based rule as getSubproject; index 0 or above the count yields an empty search,
      // never null.
      if (index < 1 || index > getNumSearches())
      {
        return new ms_distiller_master_search();
      }

      return searches_[index - 1];
    }

    /// <summary>
    /// Checks if master project has search with the specified id.
    /// </summary>
    /// <param name="id">
    /// The id.
    /// </param>
    /// <returns>
    /// This returns a <see cref="PurifierMasterSearch"/>. It will return an invalid search (an empty one) if the specified ID is not found.
    /// </returns>
    public ms_distiller_master_search getSearchById(int id)
    {
      // Creates the list as a side effect, so a lookup on an empty project leaves an empty but
      // non-null searches list.
      if (searches_ == null)
      {
        searches_ = new List<ms_distiller_master_search>();
      }

      // Returns null when no search has this id, not the empty search that getSearch returns.
      return searches_.Where(s => s.getId() == id).FirstOrDefault();
    }

    /// <summary>
    /// The load xml.
    /// </summary>
    /// <param name="xmlSchemaPath">
    /// The xml schema path.
    /// </param>
    /// <param name="xmlText">
    /// The xml text.
    /// </param>
    /// <returns>
    /// This function loads the master project xml string.
    /// </returns>
    public override bool loadXml(string xmlSchemaPath,
                                 string xmlText)
    {

      // The base parser validates and loads first; our own lists are filled only when it succeeds.
      bool bret = base.loadXml(xmlSchemaPath, xmlText);

      if (bret)
      {
        using (XmlReader rd = XmlReader.Create(new StringReader(xmlText)))
        {
          bret = parseXml(rd);
        }
      }


      return bret;
    }

    /// <summary>
    /// This function loads the master project xml text file.
    /// </summary>
    /// <param name="xmlSchemaPath">The xml schema path.</param>
    /// <param name="xmlFilename">The xml filename.</param>
    /// <returns>This function loads the master project xml file.</returns>
    public override bool loadXmlFile(string xmlSchemaPath,
                                     string xmlFilename)
    {
      bool bret = base.loadXmlFile(xmlSchemaPath, xmlFilename);
      if (bret)
      {
        // The file is opened a second time for our own parse after the base call has read it.
        using (XmlReader rd = XmlReader.Create(new FileStream(xmlFilename, FileMode.Open), new XmlReaderSettings { CloseInput = true }))
        {
          bret = parseXml(rd);
        }
      }

      return bret;
    }

    /// <summary>
    /// This function loads a master project stream.
    /// </summary>
    /// <param name="xmlSchemaPath">
    /// The xml schema path.
    /// </param>
    /// <param name="xmlStream">
    /// The xml stream.
    /// </param>
    /// <returns>
    /// The load xml stream.
    /// </returns>
    public override bool loadXmlStream(string xmlSchemaPath,
                                       ms_input_string_stream xmlStream)
    {
      StringBuilder strRes = new StringBuilder();

      xmlStream.beginRead();
      // Reads 1024-character chunks until an empty or null read, then parses the whole text
      // through loadXml.
      for (bool bok = false; !bok; )
      {
        string read = xmlStream.read(1024);
        if ((read == null) || (read.Length == 0))
          bok = true;
        else
          strRes.Append(read);
      }

      xmlStream.endRead();

      return loadXml(xmlSchemaPath, strRes.ToString());
    }

    #endregion

    /// <summary>
    /// Generates the XML document for this instance.
    /// </summary>
    /// <returns>
    /// XML document.
    /// </returns>
    public XmlDocument GenerateXML(bool saveAs)
    {
      try
      {
        XmlDocument xmlDoc = new XmlDocument();
        XmlNode xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
        xmlDoc.AppendChild(xmlDeclaration);

        // Every element must use this namespace, or the written file does not match the schema
        // named in schemaLocation.
        XmlElement xmlMasterProject = xmlDoc.CreateElement("MasterProject", "http://www.quasanix.com/xmlns/schema/distiller_master_project_1");
        xmlMasterProject.SetAttribute("majorVersion", "1");
        xmlMasterProject.SetAttribute("minorVersion", "0");
        xmlMasterProject.SetAttribute("current", current_.ToString());
        // The count covers all sub-projects, while the Searches count below covers only
        // non-deleted searches.
        xmlMasterProject.SetAttribute("count", getNumSubprojects().ToString());
        xmlMasterProject.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
        xmlMasterProject.SetAttribute("schemaLocation",
                                      "http://www.w3.org/2001/XMLSchema-instance",
                                      "http://www.quasanix.com/xmlns/schema/distiller_master_project_1 http://www.quasanix.com/xmlns/schema/distiller_master_project_1/distiller_master_project_1.xsd");

        // Every sub-project must be a PurifierSubproject here; any other type makes the cast null
        // and the exception path returns null.
        for (int i = 1; i <= getNumSubprojects(); i++)
          (getSubproject(i) as PurifierSubproject).ToXML(xmlDoc, xmlMasterProject, saveAs);

        // The Searches element is left out entirely when no active search remains.
        if (getNumActiveSearches() > 0)
        {
            XmlElement xmlSearches = xmlDoc.CreateElement("Searches", "http://www.quasanix.com/xmlns/schema/distiller_master_project_1");
            xmlMasterProject.AppendChild(xmlSearches);
            xmlSearches.SetAttribute("count", getNumActiveSearches().ToString());

            for (int i = 1; i <= getNumSearches(); i++)
            {
                PurifierMasterSearch search = getSearch(i) as PurifierMasterSearch;
                if (!search.IsDelete)
                    search.ToXML(xmlDoc, xmlSearches);
            }
        }

        // The root is attached last, after its whole subtree has been built.
        xmlDoc.AppendChild(xmlMasterProject);
        return xmlDoc;
      }
      catch(Exception e)
      {
        // Any failure is logged and reported as a null document, so callers must check for null.
        PurifierApiEnvironment.LoggingMonitor.LogException(e, ms_loggingmonitor.Source_e.APPLICATION, PurifierApiEnvironment.IsLogExceptionStackTrace);
        return null;
      }
    }

    public int GetCurrent()
    {
      return current_;
    }

    public bool SetCurrent(int index)
    {
      lock (lock_)
      {
        //check if index is valid
        if (index >= 0 && index <= getNumSubprojects())
        {
          current_ = index;
          return true;
        }
        return false;
      }
    }

    internal void AddSubproject(ms_distiller_sub_project subProject)
    {
      lock (lock_)
      {
        if (subprojects_ == null)
        {
          subprojects_ = new List<ms_distiller_sub_project>();
        }

        subprojects_.Add(subProject);
      }
    }

    internal void AddSubproject(IProject project, bool raw)
    {
      lock (lock_)
      {
        if (subprojects_ == null)
        {
          subprojects_ = new List<ms_distiller_sub_project>();
        }

        // Keeps the project's Index equal to its 1-based position in the list.
        if (project is Project)
          (project as Project).Index = getNumSubprojects() + 1;

        subprojects_.Add(new PurifierSubproject(project, raw));
      }
    }

    internal void InsertSubproject(IProject project, bool raw)
    {
      lock (lock_)
      {
        if (subprojects_ == null)
        {
          subprojects_ = new List<ms_distiller_sub_project>();
        }

        // An index inside the current range inserts at that 1-based position and shifts later
        // entries; any other index appends and rewrites the project's Index to the new last
        // position.
        if (project.Index > 0 && project.Index <= subprojects_.Count)
        {
            subprojects_.Insert(project.Index - 1, new PurifierSubproject(project, raw));
        }
        else
        {
            (project as Project).Index = getNumSubprojects() + 1;
            subprojects_.Add(new PurifierSubproject(project, raw));
        }
      }
    }

    internal bool RemoveSubproject(IProject project)
    {
      lock(lock_)
      {
        // Assumes project.Index is 1-based and at least 1; the check only rejects indexes above
        // the count.
        if (subprojects_ != null && subprojects_.Count >= project.Index)
        {
          subprojects_.RemoveAt(project.Index - 1);
          return true;
        }
      }

      return false;
    }

    internal void AddMasterSearch(ms_distiller_master_search search)
    {
      lock (lock_)
      {
        if (searches_ == null)
        {
          searches_ = new List<ms_distiller_master_search>();
        }

        // Only searches without an id get one, so ids read from XML are kept even if they
        // duplicate each other.
        if (search.getId() == 0 && search is PurifierMasterSearch)
        {
          (search as PurifierMasterSearch).SetId(GetNextMasterSearchId());
        }

        searches_.Add(search);
      }
    }

    /// <summary>
    /// Returns one more than the highest id, so gaps are never reused; for ids 1, 2 and 5 this
    /// returns 6.
    /// </summary>
    internal int GetNextMasterSearchId()
    {
      lock (lock_)
      {
        if (searches_ == null || searches_.Count == 0)
          return 1;

        int lastId = 0;
        foreach (ms_distiller_master_search search in searches_)
        {
          if (search.getId() > lastId)
            lastId = search.getId();
        }

        return ++lastId;
      }
    }

    /// <summary>
    /// Parses the xml.
    /// </summary>
    /// <param name="reader">
    /// The reader.
    /// </param>
    private bool parseXml(XmlReader reader)
    {
      bool bret = true;
      // Each section is re-read from its own copy of the MasterProject outer XML, because
      // ReadOuterXml advances the reader past the element.
      if (reader.ReadToFollowing("MasterProject"))
      {
        string outXml = reader.ReadOuterXml();

        using (XmlReader wrap = XmlReader.Create(new StringReader(outXml)))
        {
          wrap.MoveToContent();
          // A missing or non-numeric "current" attribute becomes 0.
          current_ = (wrap.GetAttribute("current").ToInt(0));

          // ReadOuterXml leaves the reader on the next node, which may already be the next
          // sub-project; otherwise ReadToFollowing, then ReadToNextSibling, looks for it.
          while ((wrap.NodeType == XmlNodeType.Element && wrap.Name == "SubProject") || wrap.ReadToFollowing("SubProject") || wrap.ReadToNextSibling("SubProject"))
          {
            PurifierSubproject subProj = new PurifierSubproject();
            // The first sub-project that fails to parse stops the loop, and searches are then not
            // loaded; any sub-projects already added stay in the list.
            if (!(bret = subProj.ParseXML(wrap.ReadOuterXml())))
              break;

            AddSubproject(subProj);
          }
        }

        if (bret)
        {
          // A fresh reader is used because the sub-project loop has already consumed the first
          // one.
          using (XmlReader wrap = XmlReader.Create(new StringReader(outXml)))
          {
            //parse master level searches
            if (wrap.ReadToFollowing("Searches") || wrap.ReadToNextSibling("Searches"))
            {
              while ((wrap.NodeType == XmlNodeType.Element && wrap.Name == "Search") || wrap.ReadToFollowing("Search") || wrap.ReadToDescendant("Search"))
              {
                PurifierMasterSearch search = new PurifierMasterSearch();
                string strSearch = wrap.ReadOuterXml();
                if (!(bret = search.ParseXML(strSearch)))
                  break;

                // Searches whose parsed id is 0 are given the next id above the highest already
                // present.
                AddMasterSearch(search);
              }
            }
          }
        }
      }

      return bret;
    }

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;
    private void RaisePropertyChanged(String property)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(property));
    }
    #endregion

  }
}
