namespace quasanix.purifier_api
{
    /// <summary>
    /// Any object that can supply a peak list.
    /// </summary>
    public interface IPeakListSource
    {
        PeakList ToPeakList();
    }
}
