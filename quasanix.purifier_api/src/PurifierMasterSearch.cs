/*
 * Holds one master merge search: an integer id, a parser cache filename, a boundary string, an
 * ordered list of name/value search parameters and an ordered list of subsearches, served to the
 * parser through the ms_distiller_master_search overrides. The internal setters and Add methods
 * fill it in. ToXML writes it as a Search element with SearchParams and SubSearches children in
 * the distiller_master_project_1 namespace, and ParseXML reads the same layout back. The id drives
 * both getId and the peptide summary cache stream name. The subsearch and parameter lists stay
 * null until the first add, and the counting and lookup methods treat null as empty.
 */
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.internalclasses;

namespace quasanix.purifier_api
{
    /// <summary>
    /// Describes a master merge search
    /// </summary>
    public class PurifierMasterSearch : ms_distiller_master_search
    {
        /// <summary>
        /// Returned by getId and added to the peptide summary cache offset to form a stream name; 0
        /// until SetId or ParseXML sets it.
        /// </summary>
        private int id_;
        private string parserCache_;
        /// <summary>
        /// Created on the first add; ToXML serialises each entry through PurifierSubsearch.ToXML,
        /// so entries are expected to be PurifierSubsearch instances.
        /// </summary>
        private List<ms_distiller_subsearch> subsearches_;
        private string boundary_;
        /// <summary>
        /// Kept in insertion order and written as Param elements in that order; duplicate names are
        /// kept as separate entries.
        /// </summary>
        private List<Tuple<string, string>> searchParameters_;

        /// <summary>
        /// Gets or sets the identifier of the filesets that will be updated following a merge search
        /// </summary>
        public string FilesetId { get; set; }
        /// <summary>
        /// Gets or sets a flag that indicates if the master search should be deleted
        /// </summary>
        public bool IsDelete { get; set; }
        public PurifierMasterSearch()
        {
            
        }

        /// <summary>
        /// Gets the filename of the parser cache for the downloaded results for the search
        /// </summary>
        /// <returns>filename</returns>
        public override string getCacheFilename()
        {
            return parserCache_;
        }

        /// <summary>
        /// Gets the identifier of the master search.
        /// This is used to generate unique stream names for storing each downloaded search
        /// </summary>
        /// <returns>master search identifier</returns>
        public override int getId()
        {
            return id_;
        }

        /// <summary>
        /// Gets the cache name for the stream containing the cached peptide summary data for the search
        /// </summary>
        /// <returns>cache name</returns>
        override public string getCombinedPeptideSummaryCacheStreamName()
        {
            // The sum of the offset and the id is written in uppercase hexadecimal, so a sum of 26
            // gives a name ending in "+1A".
            return "rover_data+" + ((RovFileStreamNamesAndOffsets.PEPTIDE_SUMMARY_CACHE_OFFSET + this.getId())).ToString("X");
        }

        /// <summary>
        /// Gets number of subsearches in master merge search
        /// </summary>
        /// <returns>number of subsearches</returns>
        public override int getNumSubsearches()
        {
            if (subsearches_ != null)
                return subsearches_.Count;
            else
                return 0;
        }

        public override ms_distiller_subsearch getSubsearch(int index)
        {
            // The index is one-based: with three subsearches, 1 to 3 map to list positions 0 to 2,
            // while 0 or 4 fall through to a new empty ms_distiller_subsearch rather than null.
            if (index >= 1 && index <= this.getNumSubsearches())
            {
                return subsearches_[index - 1];
            }
            else
            {
                return new ms_distiller_subsearch();
            }
        }

        public bool IncludesTaskid(string taskid)
        {
            // Task ids are compared with string equality; when no subsearch has been added the
            // null-conditional yields null, so the result is false.
            return subsearches_?.Where(s => s.getTaskId() == taskid).FirstOrDefault() != null;
        }

        internal void SetCacheFilename(string cacheFilename)
        {
            parserCache_ = cacheFilename;
        }

        internal void SetId(int id)
        {
            id_ = id;
        }

        internal void AddSubSearch(string taskId, string title, string resultsFile)
        {
            if (subsearches_ == null)
                subsearches_ = new List<ms_distiller_subsearch>();
            subsearches_.Add(new PurifierSubsearch(taskId, title, resultsFile));
        }

        internal void ToXML(XmlDocument doc, XmlElement searches)
        {
            // The Search element carries the id and cache filename as attributes and is attached
            // to the parent before its children are built.
            XmlElement searchnode = doc.CreateElement("Search",
                "http://www.quasanix.com/xmlns/schema/distiller_master_project_1");
            searchnode.SetAttribute("id", getId().ToString());
            searchnode.SetAttribute("parserCache", getCacheFilename());
            searches.AppendChild(searchnode);

            XmlElement searchParamsNode = doc.CreateElement("SearchParams",
                "http://www.quasanix.com/xmlns/schema/distiller_master_project_1");
            // SearchParams is written with the boundary even when there are no parameters, so
            // ParseXML always finds it to read the boundary from.
            searchParamsNode.SetAttribute("boundary", this.boundary_);
            searchnode.AppendChild(searchParamsNode);
            if (searchParameters_ != null && searchParameters_.Count > 0)
            {
                foreach (var param in searchParameters_)
                {
                    XmlElement paramNode = doc.CreateElement("Param",
                        "http://www.quasanix.com/xmlns/schema/distiller_master_project_1");
                    searchParamsNode.AppendChild(paramNode);
                    paramNode.SetAttribute("name", param.Item1);
                    paramNode.SetAttribute("value", param.Item2);
                }
            }

            // SubSearches is left out entirely when there are no subsearches, and ParseXML then
            // finds no SubSearch elements to read.
            if (this.getNumSubsearches() > 0)
            {
                XmlElement subsearchesNode = doc.CreateElement("SubSearches",
                "http://www.quasanix.com/xmlns/schema/distiller_master_project_1");
                searchnode.AppendChild(subsearchesNode);
                foreach (var s in subsearches_)
                {
                    (s as PurifierSubsearch).ToXML(doc, subsearchesNode);
                }
            }
        }

        /// <summary>
        /// Adds the given object as it is, whereas AddSubSearch builds a new PurifierSubsearch from
        /// strings.
        /// </summary>
        internal void AddSubsearch(ms_distiller_subsearch search)
        {
            if (subsearches_ == null)
                subsearches_ = new List<ms_distiller_subsearch>();
            subsearches_.Add(search);
        }

        internal bool ParseXML(string xml)
        {
            bool success = true;
            // Empty or whitespace input leaves every field unchanged and returns true.
            if (!string.IsNullOrWhiteSpace(xml))
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    // Only the first Search element is read; if there is none, nothing is set and
                    // the result is still true.
                    if (reader.ReadToFollowing("Search"))
                    {
                        parserCache_ = reader.GetAttribute("parserCache");
                        id_ = reader.GetAttribute("id").ToInt(id_);

                        // ReadToDescendant is tried only when ReadToFollowing has found nothing.
                        if (reader.ReadToFollowing("SearchParams") || reader.ReadToDescendant("SearchParams"))
                        {
                            boundary_ = reader.GetAttribute("boundary");

                            // ReadOuterXml copies the whole SearchParams element into a separate
                            // reader so the Param scan cannot run past it. It also moves the main
                            // reader beyond SearchParams, so the later SubSearch scan starts after
                            // it.
                            using (var searchParamsReader = XmlReader.Create(new StringReader(reader.ReadOuterXml())))
                            {
                                while (searchParamsReader.ReadToFollowing("Param") || searchParamsReader.ReadToFollowing("Param"))
                                {
                                    // Parameters are appended to any already held, so parsing into
                                    // a populated object adds to the list rather than replacing
                                    // it.
                                    if (searchParameters_ == null)
                                        searchParameters_ = new List<Tuple<string, string>>();

                                    searchParameters_.Add(new Tuple<string, string>(searchParamsReader.GetAttribute("name"), searchParamsReader.GetAttribute("value")));
                                }
                            }

                        }

                        if (success)
                        {
                            // The first test is needed because ReadOuterXml below leaves the
                            // reader on the node after the element it consumed, which may already
                            // be the next SubSearch; calling ReadToFollowing from there would skip
                            // that element.
                            while ((reader.NodeType == XmlNodeType.Element && reader.Name == "SubSearch") || reader.ReadToFollowing("SubSearch") || reader.ReadToNextSibling("SubSearch"))
                            {
                                var s = new PurifierSubsearch();
                                // A subsearch that fails to parse ends the loop and makes the
                                // method return false, while subsearches added before it stay in
                                // the list.
                                success = s.ParseXML(reader.ReadOuterXml());
                                if (success)
                                    this.AddSubsearch(s);
                                else
                                    break;
                            }
                        }
                    }

                }
            }
            return success;
        }

        internal void SetBoundary(string boundary)
        {
            this.boundary_ = boundary;
        }

        internal void AddSearchParameter(string name, string value)
        {
            if (searchParameters_ == null)
                searchParameters_ = new List<Tuple<string, string>>();
            searchParameters_.Add(new Tuple<string, string>(name, value));
        }
    }
}
