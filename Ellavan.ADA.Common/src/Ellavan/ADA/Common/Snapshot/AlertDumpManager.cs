/*
 * Makes sure the alert dump file exists in the repository's real-time directory, then passes each
 * batch to a single AlertDump that is built on the first non-empty batch and reused after that.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.Common.Snapshot
{
    using ChangesProcessors;

    public class AlertDumpManager : INativeChangeProcessor
    {
        private string fileAlertDump;
        private readonly Repository.Repository repository;
        private readonly string _domainName;
        private AlertDump _alertDump;
        private IObjectPropertiesStorage _storage;

        /// <summary>
        /// Subclasses set these before the first non-empty batch; they are copied into the
        /// AlertDump when it is built, so later assignments do not reach it.
        /// </summary>
        protected Action<ADChangeElem, IObjectPropertiesContext> OnProcessChangingFunc;
        protected Action<ADChangeElem, IObjectPropertiesContext> OnProcessChangedFunc;

        public AlertDumpManager(string domainName, Repository.Repository repository, IObjectPropertiesStorage storage)
        {
            this.repository = repository;
            _domainName = domainName;
            _storage = storage;

            fileAlertDump = StringFunctions.MakeAlertDumpFileName(repository.RealTimeDirectory);
        }

        public virtual void ProcessChanges(IList<ADChangeElem> changes)
        {
            Trace.TraceInformation(Properties.Resources.AlertDumpManager_ProcessChanges_BEGIN);

            // The file is created even for an empty batch, because this check runs before the
            // empty test.
            if (!File.Exists(fileAlertDump))
            {
                FileFunctions.SafeFileCreate(fileAlertDump);
            }

            ProcessAlertDumpChanges(changes);

            Trace.TraceInformation(Properties.Resources.AlertDumpManager_ProcessChanges_END);
        }

        private void ProcessAlertDumpChanges(IList<ADChangeElem> changes)
        {
            Trace.TraceInformation(Properties.Resources.AlertDumpManager_ProcessAlertDumpChanges_);
            if (!changes.Any())
                return;

            // Built lazily and kept, so its lists and omit filter load once per manager, with this
            // manager's domain and storage.
            if (_alertDump == null)
            {
                _alertDump = new AlertDump(_domainName, _storage);
                _alertDump.OnProcessChangingFunc = OnProcessChangingFunc;
                _alertDump.OnProcessChangedFunc = OnProcessChangedFunc;
            }

            _alertDump.ProcessChangesThruAlertDump(changes);
        }
    }
}
