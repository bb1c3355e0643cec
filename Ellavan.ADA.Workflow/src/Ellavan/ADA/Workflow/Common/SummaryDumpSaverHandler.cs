/*
 * Writes a batch of changes to a dump file named from the current UTC time, using either a legacy
 * binary serializer or an injected transactional writer. Any failure while resolving the path or
 * writing is caught, recorded through the logger and the trace, and not rethrown, so callers carry
 * on after a failed save.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.IO.Serialization;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Workflow.Common
{
    public class SummaryDumpSaverHandler<T> : IChangeHandler where T : IChange
    {
        private readonly ILogger logger;
        private readonly string domainName;
        private readonly string directoryPath;
        /// <summary>
        /// Optional; when null, Process takes the legacy binary serializer path.
        /// </summary>
        private readonly ITransactionalWriterFactory<T> mapedDumpWriterFactory;

        /// <summary>
        /// domainName is stored unchecked and only appears in error records.
        /// </summary>
        public SummaryDumpSaverHandler(string directoryPath, ILogger logger, string domainName, ITransactionalWriterFactory<T> mapedDumpWriterFactory = null)
        {
            if (string.IsNullOrEmpty(directoryPath))
                throw new ArgumentException("Argument is null or empty", "directoryPath");

            if (logger == null)
                throw new ArgumentNullException("logger");

            this.directoryPath = directoryPath;
            this.logger = logger;
            this.domainName = domainName;
            this.mapedDumpWriterFactory = mapedDumpWriterFactory;
        }

        public void Process(IEnumerable<IChange> changes)
        {
            string path = null;
            // Null or empty input returns before a path is resolved, so no file is written and
            // nothing is traced. Any() reads the first element, so a lazy sequence is enumerated
            // again during writing.
            if (changes == null || !changes.Any())
                return;

            // Read once so the file name and both trace messages carry the same instant.
            var processingTime = DateTime.UtcNow;

            try
            {     
                Trace.TraceInformation(
                    string.Format(
                        "Trying to save dump of changes to {0}. Current coordinated universal time: {1}. Resolving save path",
                        directoryPath,
                        processingTime));


                path = SummaryDumpsServices.GetAdSummaryTimeFileManager(directoryPath)
                    .CreateFilePath(processingTime);

                Trace.TraceInformation("Resolved save path: " + path);

                if (mapedDumpWriterFactory == null)
                {
                    new SerializableChangeWriter<T>(new LegacyDumpBinarySerializer<T>()).WriteToFile(changes, path);
                }
                else
                {
                    using (var writer = mapedDumpWriterFactory.CreateWriter(path))
                    {
                        // An item that is not a T throws InvalidCastException, which the catch
                        // turns into a logged error before Commit is reached.
                        foreach (var item in changes)
                            writer.Append((T)item);
                        writer.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogRecord(new ServiceRecord("Error while storing workflow dump. For more information see Ellavan Auditor Server trace file",
                    domainName, Status.Error, ChangeProviderType.Local.ToString()));

                Trace.TraceError(
                    string.Format(
                    "Exception occurred while trying to save dump of changes to {0}. Coordinated universal time: {1}. Exception text: {2}",
                    directoryPath,
                    processingTime,
                    ex));
            }
            // Traced after a handled failure as well as after success.
            Trace.TraceInformation("Save is finished");
        }
    }
}
