/*
 * Read-only product identity: audit system id, names and event log, product and sub-product names
 * and code, app and folder names, version, and collector id.
 */
using System;

namespace Ellavan.Spa.Common.Core
{
	public interface IProductInfo
	{
		Guid AuditSystemId {get;}
		string AuditSystemName {get;}
		string AuditSystemNameShortering {get;}

		string ProductName { get; }
		string SubProductName { get;  }
		
		int SubProductCode { get; }
		string ShortSubProductName { get; }

		string AppName { get; }
		string FolderName { get; }
		Version Version { get; }
		EventLogInfo AuditSystemEventLog {get;}

        string CollectorId { get; }
	}
}
