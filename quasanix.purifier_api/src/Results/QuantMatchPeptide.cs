/*
 * Ties a peptide hit to one quantitation match component. Its component string is read from that
 * component. Both constructors fill in the project index if the base class has not set it. In
 * multi-file projects this is the 1-based position of the query's project; otherwise it is 1.
 */
using quasanix.msquantlib;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.xic;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.Results
{
    public class QuantMatchPeptide : PurifierPeptideMascot
    {
        private QuantitationProtein protein_;
        private QuantMatchComponent component_;
        public override string ComponentStr { get { return component_.Component.getComponent(); } }
        public QuantMatchComponent Component
        {
            get
            {
                return component_;
            }
        }

        public QuantMatchPeptide(int query, int rank, Search result, QuantMatchComponent component, QuantitationProtein protein = null)
            : base(query, rank, result)
        {
            protein_ = protein;
            component_ = component;
            setProjectIndex(result);
        }

        public QuantMatchPeptide(PurifierPeptideMascot peptide, QuantMatchComponent component, QuantitationProtein protein = null)
            : base(peptide.Query, peptide.Rank, peptide.SearchResult)
        {
            component_ = component;

            protein_ = protein;
            setProjectIndex(peptide.SearchResult);
        }

        /// <summary>
        /// Searches projects 1 to GetNumberOfProjects() for the one holding the query, comparing
        /// them by reference. If the query has no project or none matches, ProjectIndex stays null.
        /// </summary>
        private void setProjectIndex(Search result)
        {
            if (this.ProjectIndex == null)
            {
                if (result.ProjectManager.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_TYPE_QUANTLIB_MULT)
                {
                    IProject project;
                    if (result.GetSearchQueryProject(this.Query, out project))
                    {
                        for (int i = 1; i <= result.ProjectManager.GetNumberOfProjects(); i++)
                        {
                            if (result.ProjectManager.GetProject(i) == project)
                            {
                                this.ProjectIndex = i;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    //if not multi file case
                    this.ProjectIndex = 1;
                }
            }
        }
    }
}
