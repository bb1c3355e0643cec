// Missing from the tree; written from its callers: INLAEnvironmentSettingsManager hands it out and
// takes it back, and 095's AutoauditController implements it around a native component handle.
using System;

namespace Ellavan.Interop.Interfaces.Nla
{
    /// <summary>
    /// Auto-audit controller returned by INLAEnvironmentSettingsManager.GetAutoauditController.
    /// The caller frees it with Dispose when finished.
    /// </summary>
    public interface IAutoauditController : IDisposable
    {
    }
}
