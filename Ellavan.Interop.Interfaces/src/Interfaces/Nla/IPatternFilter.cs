using System;
using System.Runtime.InteropServices;
using Ellavan.AuditCore;

namespace Ellavan.Interop.Interfaces.Nla
{
    /// <summary>
    /// Fixed COM interface ID. With passIfNoRuleApplied false, the filter rejects every name that
    /// no rule covers.
    /// </summary>
    [GuidAttribute("4FEDACC3-479B-46A6-8823-77AA5F89C7A7")]
    public interface IPatternFilter : IDisposable
    {
        /// <summary>
        /// Sets rules. Currently supported only for domain controllers filters.
        /// </summary>
        /// <param name="rules">Rules (TSV format, only first column is important)</param>
        /// <param name="passIfNoRuleApplied">true/false to be returned if no rule applied</param>
        void SetRules(IACNode rules, bool passIfNoRuleApplied);
    }
}
