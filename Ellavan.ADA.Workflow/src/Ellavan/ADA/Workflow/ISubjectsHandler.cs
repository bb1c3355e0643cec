/*
 * Declares a handler that takes a sequence of subjects to process.
 */
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Workflow
{
    public interface ISubjectsHandler
    {
        void Process(IEnumerable<Subject> subjects);
    }
}
