namespace quasanix.purifier_api.Utils
{
    /// <summary>
    /// Delegate represents any applicable method in purifier_api
    /// </summary>
    /// <typeparam name="T">Return type of the method</typeparam>
    /// <param name="args">Parameters of the method</param>
    /// <returns>Method result</returns>
    public delegate T Method<T>(params object[] args);
}
