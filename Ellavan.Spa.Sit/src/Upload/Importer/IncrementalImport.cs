/*
 * Ties the generic incremental import to SharePoint snapshots in the same way as FullImport, but
 * it also takes an incremental configuration. The base gets that configuration directly, and its
 * two hidden-object limits are copied into the IncrementalFarmItemSnapshotImport. Farm import
 * errors are rewrapped by an ImportExceptionMaker before they are raised again.
 */
using System;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit;
using Ellavan.Spa.Common.Sit.Database.Bulk;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.Upload;
using Ellavan.Spa.Sit.Snapshot.Reader;
using Ellavan.Spa.Sit.Upload.DataBase;


namespace Ellavan.Spa.Sit.Upload.Importer {
    class IncrementalImport : IncrementalImport<ICreationPolicy<ISnapshotReader>> {

        protected Ellavan.Spa.Common.Sit.Upload.IImportExceptionMaker maker;

        /// <summary>
        /// The two limits are read from incrementConfiguration once, while the base-constructor
        /// arguments are evaluated. A null configuration throws at that point, and later changes to
        /// the object do not reach the item import.
        /// </summary>
        public IncrementalImport(ImportSessionConfiguration importConfiguration, IncrementalImportConfiguration incrementConfiguration, DbConnectionConfiguration dbConnectionConfiguration, ImportTask<ICreationPolicy<ISnapshotReader>> importTask, IBulkInitiator bulkInitiator, bool importRiskAssessmentData, ITraceLogger trace, CancellationToken ct) 
            : base(importConfiguration, incrementConfiguration, dbConnectionConfiguration, importTask, AdapterFactory.Create(bulkInitiator), 
                    new IncrementalFarmItemSnapshotImport(incrementConfiguration.HiddenSiteCollectionsCountDivisor, incrementConfiguration.HiddenObjectsMaxCount, Ellavan.Spa.Common.Sit.Upload.AdapterFactory.Create(ct), Ellavan.Spa.Common.Sit.Upload.AdapterFactory.Create(trace), importRiskAssessmentData),
                    Ellavan.Spa.Sit.Upload.DataBase.SpaAclForeignKeyInfo.Info,  AdapterFactory.Create(trace), AdapterFactory.Create(ct) ) { 
                    
            maker = new ImportExceptionMaker(importConfiguration);
        }

        /// <summary>
        /// The raw exception is replaced by the one maker.CreateException builds from the sender,
        /// shortcut, severity and exception; the shortcut and severity pass through unchanged.
        /// </summary>
        protected override void OnFarmImportErrors(object sender, string uploadShortcut, SeverityLevel severity, Exception ex) {
            RaiseImportErrorEvent(uploadShortcut, severity, maker.CreateException(sender, uploadShortcut, severity, ex));
        }

    }
}
