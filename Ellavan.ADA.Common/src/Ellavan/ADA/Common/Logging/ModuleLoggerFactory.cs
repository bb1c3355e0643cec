using System;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.ADA.Common.IO.Serialization;
using Ellavan.ADA.Common.Logging.Record;

namespace Ellavan.ADA.Common.Logging
{
    /// <summary>
    /// Factory methods to create logger for Platform module (ADCR or ECR or GPCR)
    /// </summary>
    public static class ModuleLoggerFactory
    {
        /// <summary>
        /// Creates the logger.
        /// </summary>
        /// <param name="serviceRecordsFilePath">The logger file path.</param>
        /// <param name="logger">The external logger.</param>
        /// <returns>Creates an instance of the <see cref="ILogger"/> interface</returns>
        public static ILogger CreateLogger(string serviceRecordsFilePath, ILogger logger)
        {
            // The legacy offset serializer flag is always true here, so records go through
            // LegacyLogger before reaching the storage logger.
            return Create(serviceRecordsFilePath, true, logger);
        }

        private static ILogger Create(string serviceRecordsFilePath, bool isLegacyApplicationOffsetSerializer, ILogger parentLogger)
        {
            // Checked before any storage is created, so a null parent logger fails without
            // touching the records file.
            if (parentLogger == null) { throw new ArgumentNullException("parentLogger"); }

            var storage = new LegacySerializableStorage<ServiceRecord, LegacyServiceRecord>(new ADCRDeserializationBinder(), serviceRecordsFilePath, new ServiceRecordConverter());
            var logger = new Logger(storage);
            ILogger recordsLogger = isLegacyApplicationOffsetSerializer ? (ILogger)new LegacyLogger(logger) : logger;

            // The reader is lazy: the records file is read on the first filtered entry, not when
            // the logger is built.
            var ocurrenceFilter = new ServiceRecordOccurrenceFilter(() => ((ILoggerReader)recordsLogger).GetRecords(r => true));
            
            var messageParser = new LegacyMessageParser();

            // Entries pass the occurrence filter before the parser and the composite of the file
            // logger and the parent logger see them.
            return new FilteringLogger(ocurrenceFilter.Filter
                , (entry) => { messageParser.TryParseRecord(entry); }
                , new CompositeLoger(recordsLogger, parentLogger));
        }
    }
}
