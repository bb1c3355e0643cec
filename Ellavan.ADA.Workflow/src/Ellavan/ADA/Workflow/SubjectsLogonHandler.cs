/*
 * Passes a set of subjects, together with the repository, to LogonSessionStorageHelper.Process and
 * traces the start and the end. An empty set skips the helper. An exception thrown inside the try
 * block is traced and swallowed, so processing ends normally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.LogonEventsStorage;
using Ellavan.ADA.Common.Repository;


namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// A handler that marks logon/logoff sessions.
    /// </summary>
    public class SubjectsLogonHandler : ISubjectsHandler
    {
        private readonly Repository _repository;
        public SubjectsLogonHandler(Repository repository)
        {
            _repository = repository;
        }
        public void Process(IEnumerable<Subject> subjects)
        {
            // Count() runs outside the try block, so a null or failing sequence throws to the
            // caller. It also enumerates the sequence before Any and the helper enumerate it
            // again.
            Trace.TraceInformation("Start Processing subjects ({0})", subjects.Count());

            try
            {
                if (subjects.Any())
                {
                    LogonSessionStorageHelper.Process(subjects, _repository);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("SubjectsLogonHandler failed." + ex);
            }

            Trace.TraceInformation("End processing subjects");
        }
    }
}
