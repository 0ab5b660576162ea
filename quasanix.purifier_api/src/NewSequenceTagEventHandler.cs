namespace quasanix.purifier_api
{
    /// <summary>
    /// Delegate invoked when a new sequence tag is available.
    /// </summary>
    public delegate void NewSequenceTagEventHandler(object sender, NewSequenceTagEventArgs args);
}
