/*
 * Looks up NetworkInfo sessions for a user and domain at a given time; where defaults to null and
 * logonId to 0.
 */
using System;
using System.DirectoryServices;
using Ellavan.ADA.AuditDataModel;
using System.Collections;
using System.Management;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.LogonEventsStorage
{
    public interface ILogonSessionManager
    {
        IEnumerable<NetworkInfo> GetSessions(string userName, string domain, DateTime when, string where = null, long logonId = 0);
    }
}
