using System.Collections.Generic;
using System.Linq;
using System.Xml;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Represents a mapping from residues to modifications
    /// </summary>
	public class ModificationMapT {
        /// <summary>
        /// Maps residue to a modification
        /// </summary>
		private Dictionary<int, string> modificationMap_;

        /// <summary>
        /// Constructs an empty modification map
        /// </summary>
		public ModificationMapT() {
			modificationMap_ = new Dictionary<int, string>();
		}

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="old"><see cref="ModificationMapT"/> instance to copy</param>
		public ModificationMapT(ModificationMapT old) {
			modificationMap_ = new Dictionary<int, string>();
			CopyFrom(old);
		}

        /// <summary>
        /// Assignment operator
        /// </summary>
        /// <param name="old"><see cref="ModificationMapT"/> instance to copy</param>
		public void CopyFrom(ModificationMapT old) {
			modificationMap_.Clear();
			if (old != null) {
				// Copies entries from old's own dictionary. A null source leaves the map empty.
				foreach (int key in old.modificationMap_.Keys)
					modificationMap_.Add(key, old.modificationMap_[key]);
			}
		}

        /// <summary>
        /// Add modification to a residue
        /// </summary>
        /// <param name="residue">Residue in the modification corresponding to the modification</param>
        /// <param name="modification">Modification name</param>
		public void AddModification(int residue, string modification) {
			// Uses the indexer, so a second modification on the same residue replaces the first
			// instead of throwing.
			modificationMap_[residue] = modification;
		}
        /// <summary>
        /// Check if residue has a modification.
        /// </summary>
        /// <param name="residue">Residue to check.</param>
        /// <returns>True if the residue has a modification, false otherwise.</returns>
		public bool IsResidueModified(int residue) {
			return modificationMap_.ContainsKey(residue);
		}

        /// <summary>
        /// Returns the residue numbers for the modifications.
        /// </summary>
        /// <returns>Residue array</returns>
		public int[] GetModifiedResidues() {
            // Sorted by residue so that the output order and the XML are stable, since Dictionary
            // enumeration order is not guaranteed.
            return (from m in modificationMap_ orderby m.Key select m.Key).ToArray();
        }

        /// <summary>
        /// Return the modification at a residue.
        /// </summary>
        /// <param name="residue">Residue number to check.</param>
        /// <returns>The modification name, or an empty string if there is no modification.</returns>
		public string GetModification(int residue) {
            if (IsResidueModified(residue))
                return modificationMap_[residue];
            else
                return "";
		}

        /// <summary>
        /// Get a list of distinct modifcations present.
        /// </summary>
        /// <returns>List of modification names.</returns>
        public List<string> GetDistinctModifications() {
            // Names are kept in order of first appearance by residue, with the set used for
            // duplicate checks. For example, residues 3→Ox, 5→Me, 9→Ox give [Ox, Me]. Blank names
            // are skipped.
            List<string> names = new List<string>();
            var tmp = new HashSet<string>();
            var mods = GetModifiedResidues();
            foreach (var mod in mods) {
                string name = GetModification(mod);
                if (!name.IsNullOrWhiteSpace()) {
                    if(!tmp.Contains(name)) {
                        names.Add(name);
                        tmp.Add(name);
                    }
                }
            }
            return names;
        }

        /** Remove all the modifications */
        public void Clear() {
            if (modificationMap_ != null)
                modificationMap_.Clear();
        }

        internal void ParseXML(string xml) {
            modificationMap_.Clear();
            if (!xml.IsNullOrWhiteSpace()) {
                using (var reader = XmlReader.Create(new System.IO.StringReader(xml))) {
                    // The ReadToNextSibling call is reached only after ReadToFollowing returns
                    // false, at which point the reader is at the end of the input.
                    while (reader.ReadToFollowing("Mod") || reader.ReadToNextSibling("Mod")) {
                        int resno;
                        string mod = reader.GetAttribute("mod");
                        // ToInt on a missing pos attribute decides the key. A duplicate pos
                        // overwrites the earlier entry.
                        resno = reader.GetAttribute("pos").ToInt();
                        AddModification(resno, mod);
                    }
                }
            }
        }

        internal void ToXml(XmlDocument doc, XmlElement parent)
        {
            XmlElement map = doc.CreateElement("ModMap", "http://www.quasanix.com/xmlns/schema/distiller_data_1");
            parent.AppendChild(map);
            var mods = GetModifiedResidues();
            foreach (int m in mods) {
                string mod = GetModification(m);
                // Blank names are not written, so they do not survive a save and load.
                if (!mod.IsNullOrWhiteSpace()) {
                    var modElement = doc.CreateElement("Mod", "http://www.quasanix.com/xmlns/schema/distiller_data_1");
                    modElement.SetAttribute("pos", m.ToString());
                    modElement.SetAttribute("mod", mod);
                    map.AppendChild(modElement);
                }
            }
        }
    }
}
