/*
 * Rewrites a Unimod configuration in place for a quantitation component. It adds or replaces the
 * component's locally defined modifications. For each isotope substitution, it shifts the masses
 * of the matching elements, the amino acids that contain them and the modifications whose deltas
 * contain them. FindMods builds a modification file over the configuration on its first call and
 * reuses it afterwards. From that file it picks the modifications whose delta, added to the
 * peptide's unexplained delta and optionally one or two 13C offsets, falls within the search
 * tolerance, then filters them by terminus and residue. Dispose releases the cached modification
 * file.
 */
namespace quasanix.purifier_api.Rover
{
   using System;
   using System.Collections.Generic;
   using quasanix.msparser;
   using PurifierApiExtensionMethods;

   /// <summary>
   /// Unimod helper
   /// </summary>
   public class UnimodHelper : IDisposable
   {
      /// <summary>
      /// Instance of <see cref="ms_umod_configfile"/>
      /// </summary>
      private ms_umod_configfile umodfile_;

      /// <summary>
      /// Instance of <see cref="ms_modfile"/>
      /// </summary>
      private ms_modfile modfile_;

      /// <summary>
      /// Initializes a new instance of the <see cref="UnimodHelper"/> class.
      /// </summary>
      /// <param name="umodfile">The Unimod configuration file</param>
      public UnimodHelper(ms_umod_configfile umodfile)
      {
         // Every lookup and update in this class goes through this configuration object.
         umodfile_ = umodfile;
      }

      /// <summary>
      /// Applies the <see cref="ms_quant_component"/>.
      /// </summary>
      /// <param name="qcomp">The <see cref="ms_quant_component"/></param>
      public void ApplyComponent(ms_quant_component qcomp)
      {
         // Local definitions are added or replaced before any mass is adjusted. The isotope pass
         // below later overwrites them with shifted copies.
         for (int i = 0; i < qcomp.getNumberOfModificationGroups(); i++)
         {
            this.AddModgroup(qcomp.getModificationGroupByNumber(i));
         }

         if (qcomp.getNumberOfIsotopes() > 0)
         {
            // newmasses maps each old element name to its mass shift, the new mono mass minus the
            // old. For example, 13.003355 - 12.0 gives 1.003355. rawmasses maps the same name to
            // the new element's mono mass as text, so the element record can be rewritten exactly.
            Dictionary<string, double> newmasses = new Dictionary<string, double>();
            Dictionary<string, string> rawmasses = new Dictionary<string, string>();
            for (int i = 0; i < qcomp.getNumberOfIsotopes(); i++)
            {
               ms_quant_isotope isotope = qcomp.getIsotope(i);
               // An isotope that lacks either name is skipped without a log entry. Unknown element
               // names are logged and skipped. If two isotopes share an old name, the later one
               // overwrites the earlier in both maps.
               if (isotope.haveNew() && isotope.haveOld())
               {
                  ms_umod_element elm1 = umodfile_.getElementByName(isotope.getOld());
                  ms_umod_element elm2 = umodfile_.getElementByName(isotope.getNew());
                  if (elm1 != null && elm2 != null)
                  {
                     double delta = elm2.getMonoMassAsNumber() - elm1.getMonoMassAsNumber();
                     newmasses[isotope.getOld()] = delta;
                     rawmasses[isotope.getOld()] = elm2.getMonoMass();
                  }
                  else
                  {
                     if (elm1 == null)
                     {
                        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.PeakListReader, 0, string.Format("Unknown element {0} in ms_quant_component {1}", isotope.getOld(), qcomp.getName()));
                     }

                     if (elm2 == null)
                     {
                        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.PeakListReader, 0, string.Format("Unknown element {0} in ms_quant_component {1}", isotope.getNew(), qcomp.getName()));
                     }
                  }
               }
            }

            // Nothing below runs unless at least one substitution resolved to two known elements.
            if (newmasses.Count > 0)
            {
               for (int i = 0; i < umodfile_.getNumberOfElements(); i++)
               {
                  ms_umod_element element = umodfile_.getElementByNumber(i);
                  // Elements are matched by title against the old names. The replacement is a copy
                  // that keeps the title but takes the new element's mono mass.
                  if (newmasses.ContainsKey(element.getTitle()))
                  {
                     ms_umod_element newelement = new ms_umod_element();
                     newelement.copyFrom(element);
                     newelement.setMonoMass(rawmasses[element.getTitle()]);
                     umodfile_.updateElementByNumber(i, newelement);
                  }
               }

               // An amino acid's stored mono mass is raised by shift × count for each element ref
               // whose symbol is a key, with the count defaulting to 1. Six refs at 1.003355 add
               // 6.02013. A copy is made only once, and only for amino acids with at least one
               // matching ref, so the others are never rewritten.
               for (int i = 0; i < umodfile_.getNumberOfAminoAcids(); i++)
               {
                  ms_umod_aminoacid aa = umodfile_.getAminoAcidByNumber(i);
                  ms_umod_aminoacid newaa = null;
                  double aamass = aa.getMonoMass();
                  for (int j = 0; j < aa.getNumberOfElemRefs(); j++)
                  {
                     ms_umod_elemref elemref = aa.getElemRef(j);
                     if (elemref != null && elemref.haveSymbol() && newmasses.ContainsKey(elemref.getSymbol()))
                     {
                        if (newaa == null)
                        {
                           newaa = new ms_umod_aminoacid();
                           newaa.copyFrom(aa);
                        }

                        int number = 1;
                        if (elemref.haveNumber())
                        {
                           number = elemref.getNumber();
                        }

                        aamass += newmasses[elemref.getSymbol()] * number;
                     }
                  }

                  if (newaa != null)
                  {
                     newaa.setMonoMass(aamass);
                     umodfile_.updateAminoAcidByNumber(i, newaa);
                  }
               }

               // Named modification files unknown to the configuration are logged and skipped.
               // Each known one is shifted on a copy, and the copy is written back only when
               // UpdateIsotope reports a change.
               for (int i = 0; i < qcomp.getNumberOfModificationGroups(); i++)
               {
                  ms_quant_modgroup grp = qcomp.getModificationGroupByNumber(i);
                  for (int j = 0; j < grp.getNumberOfModFiles(); j++)
                  {
                     string fn = grp.getModFile(j);
                     int number = umodfile_.findModFileName(fn);
                     if (number == -1)
                     {
                        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.PeakListReader, 0, string.Format("Unknown modification {0} in ms_quant_component {1}", fn, qcomp.getName()));
                        continue;
                     }

                     ms_umod_modification umod1 = umodfile_.getModificationByNumber(number);
                     ms_umod_modification umod2 = new ms_umod_modification();
                     umod2.copyFrom(umod1);
                     if (UpdateIsotope(umod2, newmasses))
                     {
                        umodfile_.updateModificationByName(fn, umod2);
                     }
                  }

                  // Each local definition is rebuilt from the group's original text rather than
                  // from the copy AddModgroup stored. The shift is therefore applied once and not
                  // stacked on an earlier update.
                  for (int j = 0; j < grp.getNumberOfLocalDefinitions(); j++)
                  {
                     ms_umod_modification umod = new ms_umod_modification(grp.getLocalDefinition(j), umodfile_);
                     if (UpdateIsotope(umod, newmasses))
                     {
                        umodfile_.updateModificationByName(umod.getTitle(), umod);
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Adds the specified <paramref name="grp"/> to the modification list.
      /// </summary>
      /// <param name="grp">An <see cref="ms_quant_modgroup"/></param>
      /// <returns><c>true</c> if the modification is successfully modified; otherwise <c>false</c></returns>
      public bool AddModgroup(ms_quant_modgroup grp)
      {
         // A definition whose title already exists replaces that modification, and any other
         // definition is appended. The method returns true unconditionally.
         for (int i = 0; i < grp.getNumberOfLocalDefinitions(); i++)
         {
            ms_umod_modification umod = new ms_umod_modification(grp.getLocalDefinition(i), umodfile_);
            if (umodfile_.Contains(umod.getTitle()))
            {
               umodfile_.updateModificationByName(umod.getTitle(), umod);
            }
            else
            {
               umodfile_.appendModification(umod);
            }
         }

         return true;
      }

      /// <summary>
      /// Updates the specified<paramref name="umod"/> isotope for a specific element with the specified mass.
      /// </summary>
      /// <param name="umod">An <see cref="ms_umod_modification"/></param>
      /// <param name="elm2mass">The <see cref="Dictionary{string, double}"/></param>
      /// <returns><c>true</c> if the isotope has been successfully updated; otherwise <c>false</c></returns>
      public bool UpdateIsotope(ms_umod_modification umod, Dictionary<string, double> elm2mass)
      {
         // For each element ref in the delta composition whose symbol is a key, the ref's number
         // times the shift is added to a running sum. Two refs of 6 at 1.003355 add 12.04026. Each
         // time the sum is non-zero after a ref, a copy of the delta is set on umod with mono mass
         // equal to the delta's mass plus the sum. The result is false when no ref matched or the
         // shifts cancel to zero.
         bool flag = false;
         ms_umod_composition delta = umod.getDelta();
         double num = 0.0;
         for (int i = 0; i < delta.getNumberOfElemRefs(); i++)
         {
            ms_umod_elemref elementByNumber = delta.getElemRef(i);

            if (elementByNumber != null && elementByNumber.haveSymbol() && elm2mass.ContainsKey(elementByNumber.getSymbol()))
            {
               num += elementByNumber.getNumber() * elm2mass[elementByNumber.getSymbol()];
            }

            if (num != 0.0)
            {
               ms_umod_composition composition = new ms_umod_composition();
               composition.copyFrom(delta);
               composition.setMonoMass(delta.getMonoMass() + num);
               umod.setDelta(composition);
               flag = true;
            }
         }
         return flag;
      }

      /// <summary>
      /// Finds the modifications just like Mascot does
      /// </summary>
      /// <param name="modname">The modification name</param>
      /// <param name="terminus">The terminus</param>
      /// <param name="modDelta">The modification delta</param>
      /// <param name="residue">The residue</param>
      /// <param name="peptide">The peptide</param>
      /// <param name="_params">The search parameters</param>
      /// <returns>An instance of <see cref="ms_modvector"/></returns>
      public ms_modvector FindMods(string modname, string terminus, double modDelta, char residue, ms_peptide peptide, ms_searchparams _params)
      {
         // When modname is found in the configuration, its configured delta replaces the caller's
         // modDelta. unknownDelta is the peptide delta left after subtracting it.
         ms_modvector mods = new ms_modvector();
         int nModIndex = umodfile_.findModFileName(modname);
         if (nModIndex != -1)
         {
            modDelta = umodfile_.getModificationByNumber(nModIndex).getDelta().getMonoMass();
         }

         double unknownDelta = peptide.getDelta() - modDelta;

         // The tolerance is taken from the search parameters at the peptide's calculated mass.
         double tol = _params.tolValue(peptide.getMrCalc());

         // The isotope-error setting enables a one-13C offset of 1.0033548 at values of 1 or more,
         // and a two-13C offset of 2.0067096 at values of 2 or more. Each offset stays 0
         // otherwise, which repeats the plain test.
         double C13Diff = 0.00;
         if (_params.getPEP_ISOTOPE_ERROR() >= 1)
            C13Diff = 1.0033548;

         double C132Diff = 0.00;
         if (_params.getPEP_ISOTOPE_ERROR() >= 2)
            C132Diff = C13Diff * 2;

         // The modification file is built once with int.MaxValue and kept for later calls. Dispose
         // clears it, so the next call builds it again.
         if (modfile_ == null)
            modfile_ = new ms_modfile(umodfile_, int.MaxValue);

         MASS_TYPE massType = MASS_TYPE.MASS_TYPE_MONO;
         for (int i = 0; i < modfile_.getNumberOfModifications(); i++)
         {
            ms_modification mod = modfile_.getModificationByNumber(i);
            // A candidate needs |unknownDelta + offset + mod delta| ≤ tol. For example,
            // unknownDelta -15.995 with a mod delta of 15.9949 sums to -0.0001, which passes a
            // tolerance of 0.01.
            if ((Math.Abs(unknownDelta + mod.getDelta(massType)) <= tol)
               || (Math.Abs(unknownDelta + C13Diff + mod.getDelta(massType)) <= tol)
               || (Math.Abs(unknownDelta + C132Diff + mod.getDelta(massType)) <= tol))
            {
               MOD_TYPES modtype = (MOD_TYPES)mod.getModificationType();
               // For "N-term", a mod is kept if it is an N-term or N-protein type, or a
               // residue-specific N-term type that modifies the residue, or any type that modifies
               // a residue not blank per IsNullOrWhiteSpace. "C-term" follows the same rule with C
               // types. The terminus strings are compared exactly.
               if (terminus == "N-term")
               {
                  if ((modtype != MOD_TYPES.MOD_TYPE_N_TERM)
                     && (modtype != MOD_TYPES.MOD_TYPE_N_PROTEIN)
                     && (((modtype != MOD_TYPES.MOD_TYPE_N_TERM_RESIDUE) && (modtype != MOD_TYPES.MOD_TYPE_N_PROTEIN_RESIDUE)) || !mod.isResidueModified(residue))
                     && (residue.ToString().IsNullOrWhiteSpace() || !mod.isResidueModified(residue)))
                  {
                     continue;
                  }
               }
               else if (terminus == "C-term")
               {
                  if ((modtype != MOD_TYPES.MOD_TYPE_C_TERM)
                     && (modtype != MOD_TYPES.MOD_TYPE_C_PROTEIN)
                     && (((modtype != MOD_TYPES.MOD_TYPE_C_TERM_RESIDUE) && (modtype != MOD_TYPES.MOD_TYPE_C_PROTEIN_RESIDUE)) || !mod.isResidueModified(residue))
                     && (residue.ToString().IsNullOrWhiteSpace() || !mod.isResidueModified(residue)))
                  {
                     continue;
                  }
               }
               else if (residue.ToString().IsNullOrWhiteSpace() || !mod.isResidueModified(residue))
               {
                  continue;
               }

               mods.appendModification(mod);
            }
         }

         return mods;
      }

      /// <summary>
      /// Disposes all held unmanaged objects that obey the release callback semantics
      /// </summary>
      public void Dispose()
      {
         this.Dispose(true);

         if (modfile_ != null)
         {
            GC.SuppressFinalize(modfile_);
            GC.SuppressFinalize(this);
         }
      }

      /// <summary>
      /// Dispose unManaged resources
      /// </summary>
      /// <param name="disposing">disposing flag.</param>
      protected void Dispose(bool disposing)
      {
         // The cached file is cleared after disposal, so a repeat call does nothing.
         if (modfile_ != null)
         {
            modfile_.Dispose();
            modfile_ = null;
         }
      }
   }
}
