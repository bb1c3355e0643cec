/*
 * Ties the generic full import to SharePoint snapshots. It wraps the bulk initiator, trace logger
 * and cancellation token in adapters from AdapterFactory and gives the base a
 * FullFarmItemSnapshotImport and the ACL foreign-key info. Farm import errors are turned into
 * exceptions from an ImportExceptionMaker before they are raised again.
 */
using System;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit;
using Ellavan.Spa.Sit.Snapshot.Reader;
using Ellavan.Spa.Sit.Upload.DataBase;
using Ellavan.Spa.Common.Sit.Upload;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.Database.Bulk;


namespace Ellavan.Spa.Sit.Upload.Importer {
    class FullImport : FullImport<ICreationPolicy<ISnapshotReader>> {

        protected IImportExceptionMaker maker;


        /// <summary>
        /// The token and the logger are each adapted by separate calls, one for the item import and
        /// one for the base.
        /// </summary>
        public FullImport(ImportSessionConfiguration importConfiguration, DbConnectionConfiguration dbConnectionConfiguration, ImportTask<ICreationPolicy<ISnapshotReader>> importTask, IBulkInitiator bulkInitiator, bool importRiskAssessmentData, ITraceLogger trace, CancellationToken ct)
            : base(importConfiguration, dbConnectionConfiguration, importTask, Ellavan.Spa.Common.Sit.Upload.AdapterFactory.Create(bulkInitiator), new FullFarmItemSnapshotImport(Ellavan.Spa.Common.Sit.Upload.AdapterFactory.Create(ct), Ellavan.Spa.Common.Sit.Upload.AdapterFactory.Create(trace), importRiskAssessmentData), Ellavan.Spa.Sit.Upload.DataBase.SpaAclForeignKeyInfo.Info, Ellavan.Spa.Common.Sit.Upload.AdapterFactory.Create(trace), Ellavan.Spa.Common.Sit.Upload.AdapterFactory.Create(ct)) { 
                                                                                                             
            maker = new ImportExceptionMaker(importConfiguration);
        }


        /// <summary>
        /// Each farm error goes through maker.CreateException with its sender, shortcut, severity
        /// and exception. The exception it builds, not the raw one, is raised with the same
        /// shortcut and severity.
        /// </summary>
        protected override void OnFarmImportErrors(object sender, string uploadShortcut, SeverityLevel severity, Exception ex) {
            RaiseImportErrorEvent(uploadShortcut, severity, maker.CreateException(sender, uploadShortcut, severity, ex));
        }

    }
}
