// Added: lost from the tree; written from its callers (the Exchange change providers hand the
// subjects of their changes to the logon/subjects handler): the changes' constructed subjects, each
// once, as 014's ChangeSubjects gives them (internal to 014).
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.Exchange
{
    internal static class ChangeHelper
    {
        public static IList<Subject> Subjects(ADChanges changes)
        {
            return SubjectHelper.UniqueSubjects(((IList<ADChangeElem>)changes).SelectMany(change => change.ConstructedSubjects));
        }
    }
}
