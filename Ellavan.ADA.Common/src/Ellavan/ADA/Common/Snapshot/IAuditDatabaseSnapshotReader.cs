/*
 * Reads the session timestamps stored for one container configuration and reports whether a zero
 * session exists and what its timestamp is.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Common.Snapshot
{
	public interface IAuditDatabaseSnapshotReader
	{
        IEnumerable<DateTime> ReadItemDatabaseSessions(CommonContainerConfiguration configuration);
		DateTime ZeroSessionDateTime { get; }
        bool ZeroSessionExists { get; }
    }
}
