/*
 * Exposes report input parameters and refreshes them from a ReportScript.
 */
using System.Collections.Generic;

namespace quasanix.purifier_api.Results
{
    public interface IWizardPageChoice
    {
        IEnumerable<ReportInputParameter> Parameters { get; }
        bool RefreshParameters(ReportScript script);
    }
}
