using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;


namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// The class is a stub that a subjects handler can be substituted with when a collection of subjects itself is not needed. Does nothing.
    /// </summary>
    public class DisabledSubjectsHandler : ISubjectsHandler
    {
        /// <summary>
        /// Deliberately empty: the subjects passed in, including null, are ignored.
        /// </summary>
        public void Process(IEnumerable<Subject> subjects)
        {
        }
    }
}
