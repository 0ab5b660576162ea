using quasanix.purifier_api.Protein;
using PurifierApiExtensionMethods;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Encapsulates information about the digests.
    /// 
    /// This is a collection of Digest items.
    /// </summary>
    public class DigestsT : IEnumerable<DigestT>, INotifyPropertyChanged
    {
        private List<DigestT> digests_;

        /// <summary>
        /// Constructor.
        /// </summary>
        public DigestsT()
        {
            digests_ = new List<DigestT>();
        }

        /// <summary>
        /// Gets the digest at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public DigestT this[int index]
        {
            get
            {
                if(index >= 0 && index < digests_.Count)
                {
                    return digests_[index];
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the number of Digests.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                return digests_.Count;
            }
        }

        /// <summary>
        /// Adds the digest to this collection.
        /// </summary>
        /// <param name="digest">The digest to add.</param>
        public void AddDigest(DigestT digest)
        {
            // A digest that is already in the collection is ignored, so Count changes and the
            // event is raised only when the list really changes.
            if(!digests_.Contains(digest))
            {
                digests_.Add(digest);
                RaisePropertyChanged("Count");
            }
        }

        /// <summary>
        /// Removes the digest from this collection.
        /// </summary>
        /// <param name="digest">The digest to remove.</param>
        public void RemoveDigest(DigestT digest)
        {
            // Removing a digest that is not present does nothing and raises no event.
            if(digests_.Contains(digest))
            {
                digests_.Remove(digest);
                RaisePropertyChanged("Count");
            }
        }

        /// <summary>
        /// Parses the XML document for the Digests node which contains all of the digests.
        /// </summary>
        /// <param name="xml">The XML document.</param>
        internal void ParseXML(string xml)
        {
            // The collection is emptied first, so blank XML or XML without a Digests element
            // leaves it empty. No Count change event is raised here.
            digests_.Clear();

            if(!xml.IsNullOrWhiteSpace())
            {
                using(XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    if(reader.ReadToFollowing("Digests"))
                    {
                        // Each ReadOuterXml moves the reader past the digest it copies, possibly onto
                        // the next Digest element, which is used as it stands before searching further.
                        // The loop ends when none is left.
                        bool found = reader.ReadToFollowing("Digest");
                        while(found)
                        {
                            DigestT digest = new DigestT();
                            digest.ParseXML(reader.ReadOuterXml());
                            digests_.Add(digest);
                            found = (reader.NodeType == XmlNodeType.Element && reader.Name == "Digest") || reader.ReadToFollowing("Digest");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the digests to the calculator element.
        /// </summary>
        /// <remarks>If the digest has been deleted it is not exported.</remarks>
        /// <param name="doc">The document.</param>
        /// <param name="calculator">The calculator element.</param>
        internal void ToXML(XmlDocument doc, XmlElement calculator)
        {
            // The Digests element is always written, even when it is empty or every digest is
            // marked for deletion.
            XmlElement parentElement = doc.CreateElement("Digests", "http://www.quasanix.com/xmlns/schema/distiller_data_1");
            calculator.AppendChild(parentElement);

            foreach(DigestT digest in this)
            {
                // Digests marked for deletion stay in memory but are left out of the saved XML.
                if(!digest.Delete)
                {
                    digest.ToXML(doc, parentElement);
                }
            }
        }

        #region Implementation of the INotifyPropertyChanged interface.

        /// <summary>
        /// Raised when the value of a property on this instance changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged function if not null.
        /// </summary>
        /// <param name="property">The property name that changed.</param>
        private void RaisePropertyChanged(string property)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        #region Implementation of the IEnumerable interface.

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<DigestT> GetEnumerator()
        {
            return digests_.GetEnumerator();
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return digests_.GetEnumerator();
        }

        #endregion
    }
}
