/*
 * Declares objects that yield a Spectrum and report their source.
 */
using mdroapi;

namespace quasanix.purifier_api
{
    public interface ISpectrumSource
    {
        Spectrum ToSpectrum();
        ISource GetSource();
    }
}
