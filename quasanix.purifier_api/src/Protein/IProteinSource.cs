/*
 * Declares objects that yield a protein and expose their project manager.
 */
namespace quasanix.purifier_api.Protein
{
    public interface IProteinSource
    {
        IPurifierProtein ToProtein();
        IProjectManager ProjectManager { get; }
    }
}
