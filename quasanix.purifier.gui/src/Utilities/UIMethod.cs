using System;

namespace quasanix.purifier.gui.Utilities
{
    /// <summary>
    /// A method run on the UI thread (see RunOnUIThread) and its result.
    /// </summary>
    public delegate T UIMethod<T>(params object[] args);
}
