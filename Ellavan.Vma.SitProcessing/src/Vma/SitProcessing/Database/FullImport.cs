/*
 * Specializes the library's full import for SitObjectsAnalyzer items so that farm import errors
 * are dropped instead of stored. All other import behaviour comes from the base class, which each
 * constructor reaches by passing its arguments straight through.
 */
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Vma.SitProcessing.Snapshot;
using Ellavan.Vma.SitProcessing.Util;
using System;

namespace Ellavan.Vma.SitProcessing.Database
{
    public class FullImport : Ellavan.Common.SitLib.Upload.Importer.FullImport<SitObjectsAnalyzer>
    {
        /// <summary>
        /// SitImporter uses this overload when neither test dependency is set, which leaves
        /// operator creation and bulk copy to the base class.
        /// </summary>
        public FullImport(ImportSessionConfiguration isc, DbConnectionConfiguration dbc, ImportTask<SitObjectsAnalyzer> it,
            Ellavan.Common.SitLib.Upload.IBulkInitiator bulker, IItemSnapshotImport<SitObjectsAnalyzer> itemImporter,
            Ellavan.Common.SitLib.Upload.DataBase.AclForeignKeyInfo afki, Ellavan.Common.SitLib.Utils.ITraceLogger trace,
            Ellavan.Common.SitLib.Utils.ICancellationToken cancellationToken)
            : base(isc, dbc, it, bulker, itemImporter, afki, trace, cancellationToken)
        {
        }

        /// <summary>
        /// SitImporter uses this overload when a database operator creation policy or a bulk copy
        /// factory was supplied, which lets it swap in its own instances.
        /// </summary>
        public FullImport(ImportSessionConfiguration isc, DbConnectionConfiguration dbc, ImportTask<SitObjectsAnalyzer> it,
            Ellavan.Common.SitLib.Upload.IBulkInitiator bulker, IItemSnapshotImport<SitObjectsAnalyzer> itemImporter,
            Ellavan.Common.SitLib.Upload.DataBase.AclForeignKeyInfo afki, Ellavan.Common.SitLib.Utils.ITraceLogger trace,
            Ellavan.Common.SitLib.Utils.ICancellationToken cancellationToken,
            Ellavan.Common.SitLib.Upload.ICreationPolicy<Ellavan.Common.SitLib.Upload.DataBase.IDatabaseOperator> creationPolicy,
            Ellavan.Common.SitLib.Upload.DataBase.IBulkCopyManagerFactory bulkCopyFactory)
            : base(isc, dbc, it, bulker, itemImporter, afki, trace, cancellationToken, creationPolicy, bulkCopyFactory)
        {
        }

        /// <summary>
        /// Raises the <see cref="CommonImport{T}.FarmImportErrors"/> event. 
        /// <para>In case of direct SIT processing no need to save somewhere import errors.</para>
        /// </summary>
        protected override void OnFarmImportErrors(object sender, string mpItemName, SeverityLevel severity, Exception ex)
        {
            // in case of direct SIT processing no need to save somewhere import errors
        }
    }
}
