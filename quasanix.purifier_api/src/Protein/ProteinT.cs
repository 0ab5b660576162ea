/*
 * Holds a protein built from plain values: a sequence, four terminal modification names and a
 * per-residue ModificationMapT. It converts that protein to and from a Protein XML element. Before
 * a digest, PrepareModsForDigest adds the named terminal modifications to the fixed list.
 * CreateModVector then turns the residue map into a numeric vector for one peptide span. Because
 * GetPeptideCount reports a single arrangement per span, the index passed to CreateModVector has
 * no effect on its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.Peptide;
using System.Xml;
using quasanix.msparser;
using PurifierApiExtensionMethods;
using System.IO;

namespace quasanix.purifier_api.Protein
{
	public class ProteinT : IPurifierProtein
	{
		public IProjectManager ProjectManager { get; set; }

		public ModificationMapT ModMap { get; private set; }

		public String Sequence { get; set; }

		public String NTerm { get; set; }

		public String CTerm { get; set; }

		public String PepNTerm { get; set; }

		public String PepCTerm { get; set; }

		/// <summary>
		/// A protein of this kind has no accession, score or peak list of its own, so these three
		/// members return empty or null.
		/// </summary>
		public String Accession { get {
			return String.Empty;
		}
		}

		public long? Score { get {
				return null;
			}
		}

		public PeakList PeakList { get {
				return null;
			}
		}

		/// <summary>
		/// All text defaults to the empty string, and a fresh empty ModificationMapT is created, so
		/// ModMap is not null after this constructor.
		/// </summary>
		public ProteinT( String sequence = "", String nterm = "", String cterm = "", String pepnterm = "", String pepcterm = "")
		{
			ModMap = new ModificationMapT();
			Sequence = sequence;
			NTerm = nterm;
			CTerm = cterm;
			PepNTerm = pepnterm;
			PepCTerm = pepcterm;
		}

		/// <summary>
		/// Copies every value and gives the copy its own ModificationMapT built from the old one;
		/// when old is null nothing is assigned, so ModMap and the strings stay null.
		/// </summary>
		public ProteinT( ProteinT old )
		{
			if( old != null)
			{
				ModMap = new ModificationMapT( old.ModMap);
				Sequence = old.Sequence;
				NTerm = old.NTerm;
				CTerm = old.CTerm;
				PepNTerm = old.PepNTerm;
				PepCTerm = old.PepCTerm;
				ProjectManager = old.ProjectManager;
			}
		}

		/// <summary>
		/// Unlike the copy constructor, this keeps the existing ModMap instance and copies the old
		/// map's content into it rather than replacing it.
		/// </summary>
		public void CopyFrom( ProteinT old)
		{
			if( old != null)
			{
				ModMap.CopyFrom( old.ModMap);
				Sequence = old.Sequence;
				NTerm = old.NTerm;
				CTerm = old.CTerm;
				PepNTerm = old.PepNTerm;
				PepCTerm = old.PepCTerm;
				ProjectManager = old.ProjectManager;
			}
		}

		internal void ParseXML(String xml)
		{
			// Resets every value first, so empty or whitespace-only XML, or XML without a Protein
			// element, leaves an empty protein rather than the previous data.
			ModMap = new ModificationMapT();
			Sequence = "";
			NTerm = "";
			CTerm = "";
			PepNTerm = "";
			PepCTerm = "";

			if (!xml.IsNullOrWhiteSpace())
			{
				using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
				{
					if (reader.ReadToFollowing("Protein"))
					{
						// XmlReader.GetAttribute gives null for a missing attribute, so after
						// parsing a terminal name may be null rather than empty; since ToXML omits
						// blank names, a round trip usually produces that null.
						Sequence = reader.GetAttribute("Sequence");
						NTerm = reader.GetAttribute("NTerm");
						CTerm = reader.GetAttribute("CTerm");
						PepNTerm = reader.GetAttribute("PepNTerm");
						PepCTerm = reader.GetAttribute("PepCTerm");

						// Reads on from the Protein start tag to the following ModMap element and
						// passes its whole markup to the map's own parser.
						if (reader.ReadToFollowing("ModMap"))
						{
							ModMap.ParseXML(reader.ReadOuterXml());
						}
					}
				}
			}
		}

		internal void ToXML(XmlDocument document, XmlElement parent)
		{
			XmlElement proteinElement = document.CreateElement("Protein", @"http://schemas.example/xmlns/schema/distiller_data_1");
			parent.AppendChild(proteinElement);

			proteinElement.SetAttribute("Sequence", this.Sequence);
			// Sequence is always written, but blank terminal names are left out of the element.
			if (!NTerm.IsNullOrWhiteSpace())
			{
				proteinElement.SetAttribute("NTerm", NTerm);
			}

			if (!CTerm.IsNullOrWhiteSpace())
			{
				proteinElement.SetAttribute("CTerm", CTerm);
			}

			if (!PepNTerm.IsNullOrWhiteSpace())
			{
				proteinElement.SetAttribute("PepNTerm", PepNTerm);
			}

			if (!PepCTerm.IsNullOrWhiteSpace())
			{
				proteinElement.SetAttribute("PepCTerm", PepCTerm);
			}

			if (ModMap != null)
				ModMap.ToXml(document, proteinElement);
		}


		/// <summary>
		/// Add the protein's terminal modifications to the fixed modifications
		/// (if they are known to the modification file).
		/// </summary>
		/// <param name="fixedMods">fixed modification list</param>
		/// <param name="varMods">variable modification list</param>
		/// <param name="manager">project manager to use</param>
		public void PrepareModsForDigest(ms_modvector fixedMods, ms_modvector varMods, IProjectManager manager = null)
		{
			// An explicit manager takes priority; otherwise the one stored on the protein is used,
			// and whichever is used is stored for later calls.
			if (manager == null)
			{
				manager = ProjectManager;
			}

			// Without configuration files or a fixed list there is nothing to look up or add, so
			// the call returns at once.
			if (manager == null || manager.MascotConfigFiles == null || fixedMods == null)
			{
				return;
			}

			ProjectManager = manager;

			if (manager.MascotConfigFiles.ModFile != null)
			{
				// Each terminal name is looked up in the modification file; names the file does
				// not know are skipped, and a modification already in the fixed list is not
				// appended again.
				if (!NTerm.IsNullOrWhiteSpace() )
				{
					ms_modification mod = manager.MascotConfigFiles.ModFile.getModificationByName(NTerm);
					if (mod != null && !fixedMods.Contains(mod))
					{
						fixedMods.appendModification(mod);
					}
				}

				if( !CTerm.IsNullOrWhiteSpace() )
				{
					ms_modification mod = manager.MascotConfigFiles.ModFile.getModificationByName(CTerm);
					if (mod != null && !fixedMods.Contains(mod))
					{
						fixedMods.appendModification(mod);
					}
				}

				if( !PepNTerm.IsNullOrWhiteSpace() )
				{
					ms_modification mod = manager.MascotConfigFiles.ModFile.getModificationByName(PepNTerm);
					if (mod != null && !fixedMods.Contains(mod))
					{
						fixedMods.appendModification(mod);
					}
				}

				if( !PepCTerm.IsNullOrWhiteSpace() )
				{
					ms_modification mod = manager.MascotConfigFiles.ModFile.getModificationByName(PepCTerm);
					if (mod != null && !fixedMods.Contains(mod))
					{
						fixedMods.appendModification(mod);
					}
				}
			}
		}

		/// <summary>
		/// A plain protein has one modification arrangement per span, which is why CreateModVector
		/// does not use its index argument.
		/// </summary>
		public int GetPeptideCount(int start, int end)
		{
			return 1;
		}

		public vectori CreateModVector(int index, int start, int end, ms_modvector selectedVariableMods = null)
		{
			// With no selected list, mod numbers come from the position of each name in the map's
			// own distinct modification names.
			List<String> distinctMods = selectedVariableMods==null ? ModMap.GetDistinctModifications() : null;

			vectori vecReturn = new vectori();
			// The layout is one terminal slot, one slot per residue from start to end inclusive,
			// then another terminal slot; for start 3 and end 5, with residue 4 carrying the
			// second listed mod, the result is 0,0,2,0,0.
			vecReturn.Add(0); // N_TERM

			for (int i = start; i <= end; ++i)
			{
				if (ModMap.IsResidueModified(i))
				{
					String mod = ModMap.GetModification(i);

					// For the distinct-name list, a name that is not found gives -1, which the
					// increment below turns into 0, the same value as an unmodified residue.
					Int32 modIndex = -1;

					if (selectedVariableMods != null)
						modIndex = selectedVariableMods.IndexOf(mod);
					else
						modIndex = distinctMods.IndexOf(mod);

					modIndex++; // 0-none, 1-first mod, 2-second mod....

					vecReturn.Add(modIndex);
				}
				else
				{
					vecReturn.Add(0);
				}
			}

			vecReturn.Add(0); // C_TERM;
			return vecReturn;
		}
	}
}
