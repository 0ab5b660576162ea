/*
 * Builds BLAST query URLs from a server's base address and its protein or peptide argument
 * template, then hands each URL to Process.Start. LaunchTag and LaunchDenovo first join residues
 * from sequence tags or a de novo solution into one string. They then open two searches: one for
 * that string and one for its reversed form. A null server makes the launch and open methods do
 * nothing, and makes the URL builders return an empty string.
 */
using System;
using System.Diagnostics;
using System.Text;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.legacy;
using quasanix.purifier_api.sequencetags;
using quasanix.purifier.gui.resources;
using quasanix.purifier_api.Utils;

namespace quasanix.purifier.gui.Lib
{
    public static class BlastServerExtensionMethods
    {
        #region Launching Blast
        
        /// <summary>
        /// Each displayable tag gets its own pair of searches, so N tags start 2N processes. Only
        /// the first alternative at each tag position, singleTag[i][0], is used. For example,
        /// positions whose first entries are "P", "E" and "K" give "PEK" plus its reverse.
        /// </summary>
        public static void LaunchTag(this BlastServer server,ISequenceTagProvider tag)
        {
            if(server != null && tag != null)
            {
                var sequenceTags = tag.ToDisplayableSequenceTags();

                foreach (var singleTag in sequenceTags)
                {
                    // A fresh builder for every tag keeps the residues of one tag from running
                    // into the next.
                    StringBuilder sb = new StringBuilder();

                    for(int i = 0; i < singleTag.Count;i++)
                    {
                        sb.Append(singleTag[i][0].Sequence);
                    }

                    //blasts sequence tag
                    Process.Start(server.PeptideURL(sb.ToString()));
                    //blasts reversed sequence tag
                    Process.Start(server.PeptideURL(PurifierApiExtensionMethods.ExtensionMethods.Reverse(sb.ToString())));
                }
            }
        }

        /// <summary>
        /// The combinations are built with the project's Mascot config files and the current de
        /// novo parameters. Unlike LaunchTag, the whole solution is joined into a single string, so
        /// exactly one forward and one reversed search open.
        /// </summary>
        public static void LaunchDenovo(this BlastServer server, IDeNovoSolutionProvider denovoProvider)
        {
            if (server != null && denovoProvider != null)
            {
                PurifierDenovoCombs Combinations = denovoProvider.DeNovoSolution.PurifierDenovoCombs(denovoProvider.Document.ProjectManager.MascotConfigFiles, denovoProvider.DeNovoParameters);
                StringBuilder sb = new StringBuilder();

                foreach (PurifierDenovoComb Comb in Combinations)
                {
                    sb.Append(Comb.Sequence[0].Sequence);
                }

                Process.Start(server.PeptideURL(sb.ToString()));
                Process.Start(server.PeptideURL(PurifierApiExtensionMethods.ExtensionMethods.Reverse(sb.ToString())));
            }
        }

        #endregion

        /// <summary>
        /// The two Open methods differ only in which template ConstructURL uses: the protein
        /// template here, the peptide template below.
        /// </summary>
        public static void OpenProteinBlast(this BlastServer server, string sequence)
        {
            if (server != null)
            {
                Process.Start(server.ProteinURL(sequence));
            }
        }
        public static void OpenPeptideBlast(this BlastServer server, string sequence)
        {
            if (server != null)
            {
                Process.Start(server.PeptideURL(sequence));
            }
        }

        #region Utilities

        /// <summary>
        /// ProteinURL and PeptideURL are thin selectors over ConstructURL, passing false or true
        /// for the peptide-template flag.
        /// </summary>
        public static string ProteinURL(this BlastServer server, string sequence)
        {
            if (server != null)
            {
                return server.ConstructURL(sequence, false);
            }
            return string.Empty;
        }

        public static string PeptideURL(this BlastServer server, string sequence)
        {
            if (server != null)
            {
                return server.ConstructURL(sequence, true);
            }
            return string.Empty;
        }

        /// <summary>
        /// The result is the server base, then "?" if the chosen template lacks a leading one, then
        /// the template with every occurrence of the sequence token replaced by the sequence. For
        /// example, a template of "q=" followed by the token, with sequence "PEPT", yields the base
        /// followed by "?q=PEPT".
        /// </summary>
        internal static string ConstructURL(this BlastServer server, string sequence, bool usePeptideArguments)
        {
            if (server == null)
            {
                return string.Empty;
            }

            string urlArgument = usePeptideArguments ? server.Peptide : server.Protein;

            StringBuilder sb = new StringBuilder();
            sb.Append(server.Server);

            // Only the template's first character is checked, so a template already starting with
            // "?" is not doubled. The base address itself is not inspected.
            if (!urlArgument.StartsWith("?"))
            {
                sb.Append("?");
            }

            
            // String.Replace substitutes every occurrence of the token, so a template can place
            // the sequence more than once.
            string sequenceToken = Purifier.IDS_SEQUENCETOKEN;
            urlArgument = urlArgument.Replace(sequenceToken, sequence);
            sb.Append(urlArgument);
            return sb.ToString();
        }

        #endregion
    }
}
