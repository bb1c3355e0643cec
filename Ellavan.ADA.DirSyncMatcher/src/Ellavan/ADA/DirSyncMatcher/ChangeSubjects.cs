// Added: lost from the tree; written from its callers (the DirSync change providers hand the
// subjects of their changes to LogonSessionStorageHelper): the changes' constructed subjects,
// each once.
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.DirSyncMatcher
{
    internal static class ChangeSubjects
    {
        public static IList<Subject> Subjects(this ADChanges changes)
        {
            return SubjectHelper.UniqueSubjects(((IList<ADChangeElem>)changes).SelectMany(change => change.ConstructedSubjects));
        }
    }
}
