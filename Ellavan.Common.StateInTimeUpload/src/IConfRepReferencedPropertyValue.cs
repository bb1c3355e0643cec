/*
 * A reference property recorded as the security principals added and the ones removed, each in a
 * get-only list.
 */
using System.Collections.Generic;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.Common.StateInTimeUpload
{
    public interface IConfRepReferencedPropertyValue : IConfRepPropertyInfo
    {
        IList<SecurityPrincipal> AddedPrincipals { get; }
        IList<SecurityPrincipal> RemovedPrincipals { get; }
    }
}
