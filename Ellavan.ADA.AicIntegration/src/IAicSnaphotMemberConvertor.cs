/*
 * Disposable converter from ids to strings: a group call also returns the group's members, and a
 * member call takes an optional group SID.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;

using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.ADA.AicIntegration
{
    internal interface IAicSnaphotMemberConvertor : IDisposable
    {
        string ConvertGroupTo(Guid id, out IEnumerable<SecurityPrincipal> groupMembers);

        string ConvertMemberTo(Guid id, SecurityIdentifier groupSid = null);
    }
}
