/*
 * Creates loggers that write a fixed-name service records file into the repository folder derived
 * from archive and scope settings. A repository object is built on each call.
 */
using System.IO;

using Ellavan.ADA.Common.Repository;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Common {
	public class ServiceRecordsLoggerFactory : IServiceRecordsLoggerFactory {
		private readonly string _serviceRecordFileName;

		public ServiceRecordsLoggerFactory(string serviceRecordFileName) {
			this._serviceRecordFileName = serviceRecordFileName;
		}

		public ILogger GetLoger(AuditArchiveSettings auditArchive, ScopeCommonSettings itemSettings, ILogger internalLogger) {
			return Logging.ModuleLoggerFactory.CreateLogger(Path.Combine(RepositoryFactory.CreateStaRepository(auditArchive, itemSettings).ServiceRecordsDirectory, this._serviceRecordFileName), internalLogger);
		}

	}
}
