/*
 * Turns one SitSession into a single full database import. Scope names become item keys, and the
 * session date, zero flag and monitoring identity become the import session configuration. The
 * DatabaseAccessHelper supplies the connection details. Import builds a FullImport from these
 * parts and runs it, and the unit testing constructor can swap in the database operator creation
 * policy and bulk copy factory.
 */
using Ellavan.Common.SitLib.Upload;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Common.SitLib.Utils;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.SitProcessing.Snapshot;
using Ellavan.Vma.SitProcessing.Util;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Ellavan.Vma.SitProcessing.Database
{   
    /// <summary>
    /// Importer class.
    /// <para>Takes SitObjectsAnalyzer and Stores in to the database object and permissions separately.</para>
    /// </summary>
    public class SitImporter
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SitImporter(string moId, string moName, DatabaseAccessHelper databaseAccessHelper, CancellationToken cancellationToken)
        {
            moId_ = moId;
            moName_ = moName;
            databaseAccessHelper_ = databaseAccessHelper;
            // The token is stored by value and wrapped into a new CancellationTokenWrapper for
            // each import.
            cancellationToken_ = cancellationToken;
        }

        /// <summary>
        /// Constructor for unit testing.
        /// </summary>
        public SitImporter(string moId, string moName, DatabaseAccessHelper databaseAccessHelper, CancellationToken cancellationToken, Ellavan.Common.SitLib.Upload.ICreationPolicy<IDatabaseOperator> creationPolicy, IBulkCopyManagerFactory bulkCopyFactory)
            : this(moId, moName, databaseAccessHelper, cancellationToken)            
        {
            creationPolicy_ = creationPolicy;
            bulkCopyFactory_ = bulkCopyFactory;
        }

        /// <summary>
        /// Imports the specified items holder.
        /// </summary>
        /// <param name="itemsHolder">The items holder.</param>
        public void Import(SitSession itemsHolder)
        {
            // An empty session is logged as a warning and skipped, returning before any import
            // configuration is built.
            if (itemsHolder.Items.Count() == 0)
            {
                Trace.TraceWarning(string.Format("Workflow becomes empty by removing files/folders related to same DateTime = {0:s}. Those souldn't be added into the database: id {1}", itemsHolder.SessionDateTime, moName_));
                return;
            }

            ImportSessionConfiguration importConfiguration = new ImportSessionConfiguration();
            importConfiguration.IsZeroSession = itemsHolder.IsZeroSession;
            importConfiguration.SessionDateTime = itemsHolder.SessionDateTime;
            importConfiguration.MonitoringPlanName = moName_;
            // Guid.Parse throws FormatException if the id given to the constructor is not a valid
            // Guid string.
            importConfiguration.MoniroringPlanId = Guid.Parse(moId_);
            importConfiguration.ProductCode = CollectorConfigStorePaths.CollectorProductCode;
            
            DbConnectionConfiguration dbConnectionConfiguration = new DbConnectionConfiguration();
            dbConnectionConfiguration.ConnectionString = databaseAccessHelper_.GetSqlConnectionString();
            dbConnectionConfiguration.ImpersonationContextRunner = databaseAccessHelper_.Impersonate;


                     
            ImportTask<SitObjectsAnalyzer> executionConfiguration =
                new ImportTask<SitObjectsAnalyzer>();

            foreach (var i in itemsHolder.Items)
            {
                // Each scope name gets a trailing backslash, so Finance becomes Finance\ in both
                // the import list and the existing item list.
                var itemName = i.Key + "\\";
                executionConfiguration.ImportList.Add(itemName, i.Value);

                executionConfiguration.ExistingItemList.Add(itemName);
            }

            var bulkInitiator = new BulkInitiator();
            var importer = new SitItemImporter(cancellationToken_);
            var foreignKeyInfo = new AclForeignKeyInfo(Enumerable.Empty<int>(), Enumerable.Empty<int>());
            
            ITraceLogger logger = new SitTraceLogger();
            // The plain constructor is chosen only when both test dependencies are null; if just
            // one was supplied, the other is passed to the extended overload as null.
            var commonImport = creationPolicy_ == null && bulkCopyFactory_ == null
                ? new FullImport(importConfiguration, dbConnectionConfiguration, executionConfiguration, bulkInitiator,
                    importer, foreignKeyInfo, logger, new CancellationTokenWrapper(cancellationToken_))
                : new FullImport(importConfiguration, dbConnectionConfiguration, executionConfiguration, bulkInitiator,
                    importer, foreignKeyInfo, logger, new CancellationTokenWrapper(cancellationToken_), creationPolicy_, bulkCopyFactory_);

            // Exceptions from the import are not caught here and reach the caller.
            commonImport.Import();
        }

        #region private

        private DatabaseAccessHelper databaseAccessHelper_;
        private string moId_;
        private string moName_;
        private CancellationToken cancellationToken_;
        /// <summary>
        /// Both stay null unless the unit testing constructor set them; whether they are null picks
        /// the FullImport overload.
        /// </summary>
        private ICreationPolicy<IDatabaseOperator> creationPolicy_;
        private IBulkCopyManagerFactory bulkCopyFactory_;
        #endregion
    }
}
