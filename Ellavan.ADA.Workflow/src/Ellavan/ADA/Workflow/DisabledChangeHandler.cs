using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;


namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// The class is a stub that a change handler can be substituted with when a collection of changes itself is not needed. Does nothing.
    /// </summary>
    public class DisabledChangeHandler : IChangeHandler
    {
        /// <summary>
        /// Deliberately empty: any changes passed in, including null, are ignored and nothing is
        /// thrown.
        /// </summary>
        public void Process(IEnumerable<IChange> changes)
        {            
        }
    }
}
