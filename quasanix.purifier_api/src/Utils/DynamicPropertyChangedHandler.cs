namespace quasanix.purifier_api.Utils
{
    /// <summary>
    /// Delegate invoked when a dynamic field property changes.
    /// </summary>
    /// <param name="sender">Instance owning the dynamic field.</param>
    /// <param name="property">Dynamic property name.</param>
    public delegate void DynamicPropertyChangedHandler(object sender, string property);
}
