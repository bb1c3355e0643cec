/*
 * Defines writing, reading and clearing a StatusRecord at a named node path; one ReadStatus
 * overload takes the node directly.
 */
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common.Utils.Extensions;
using System;


namespace Ellavan.O365.Teams.Common.Status
{
    public interface IStatusManager
    {
        String StatusNodePath { get; }
        String StatusNodeName { get; }

        void WriteStatus(StatusRecord status);

        StatusRecord ReadStatus();

        StatusRecord ReadStatus(IACNode statusNode);

        void ClearStatus();
    }
}
