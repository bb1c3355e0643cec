/*
 * Runs one farm snapshot import. Import opens a snapshot reader from the creation policy, asks the
 * subclass for a full or incremental FarmImporter, copies the risk assessment flag, subscribes the
 * error handler and runs the import. The reader is disposed when Import returns or throws.
 * FullFarmItemSnapshotImport is the variant for full uploads.
 */
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Spa.Common;
using Ellavan.Spa.Sit.Snapshot.Reader;
using Ellavan.Common.SitLib.Utils;
using Ellavan.Spa.Sit.Upload.Importer.Farm;

namespace Ellavan.Spa.Sit.Upload.Importer {
    abstract class FarmItemSnapshotImport : IItemSnapshotImport<ICreationPolicy<ISnapshotReader>> {

        public FarmItemSnapshotImport(ICancellationToken ct, ITraceLogger trace, bool importRiskAssessmentData) {
            this.ct = ct;
            this.trace = trace;
            this.ImportRiskAssessmentData = importRiskAssessmentData;
        }

        public void Import( string uploadShortcut, BulkDataManager bulkDataManager, ICreationPolicy<ISnapshotReader> snapshotReaderPolicy, ImportErrorEventHandler onErrorHandler) {
            using (ISnapshotReader snapshotReader = snapshotReaderPolicy.Create()) {
                FarmImporter importer = CreateFarmImporter(uploadShortcut, bulkDataManager, snapshotReader);
                // The flag and the handler are set before importer.Import, so the run sees the
                // flag and every error it raises reaches the caller's handler.
                importer.ImportRiskAssessmentData = ImportRiskAssessmentData;
                importer.ImportErrorEvent += onErrorHandler;
                importer.Import();
            }
        }

        /// <summary>
        /// Called once per Import with the already open reader. The importer it returns is used
        /// only inside the using block, because the reader is disposed right after Import.
        /// </summary>
        protected abstract FarmImporter CreateFarmImporter(string uploadShortcut, BulkDataManager bulkDataManager, ISnapshotReader snapshotReader);
        protected ITraceLogger trace;
        protected ICancellationToken ct;
        protected bool ImportRiskAssessmentData;
    }


    class FullFarmItemSnapshotImport : FarmItemSnapshotImport {

        // Lost from the file; FullImport builds it with the base's three values, as
        // IncrementalFarmItemSnapshotImport passes them on.
        public FullFarmItemSnapshotImport(ICancellationToken ct, ITraceLogger trace, bool importRiskAssessmentData)
            : base(ct, trace, importRiskAssessmentData) {
        }

        /// <summary>
        /// Builds a FullFarmImporter, which takes no hidden-object limits, from the token and
        /// logger stored by the base.
        /// </summary>
        protected override FarmImporter CreateFarmImporter(string uploadShortcut, BulkDataManager bulkDataManager, ISnapshotReader snapshotReader)
           => new FullFarmImporter(uploadShortcut, bulkDataManager, snapshotReader, ct, trace);

    }
}
