namespace quasanix.purifier.gui.Events
{
    /// <summary>
    /// The MDI views an arrange request concerns.
    /// </summary>
    public enum PurifierMDIView_e
    {
        TIC,
        SCAN,
        PEAKLISTTABLE,
        FRAGMENTATIONTABLE,
        DIGESTTABLE,
        RESIZE
    }
}
