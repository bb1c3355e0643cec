/*
 * Extends the base delete handler's results by appending, for each change it returns, a clone
 * retyped as Create.
 */
using System.Collections.Generic;
using System.DirectoryServices.Protocols;

using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;

internal sealed class ClonedChangeSearchParser : DeleteChangeHandler
{
    public ClonedChangeSearchParser(LdapConnection connection)
        : base(connection)
    {
    }

    public override IList<ADChangeElem> ProcessObjectChange(SearchResultEntry entry)
    {
        IList<ADChangeElem> changes = base.ProcessObjectChange(entry);

        // Walking backwards from the original count means the appended clones are never revisited.
        // For example, changes A, B become A, B, clone of B, clone of A.
        for (int index = changes.Count - 1; index >= 0; index--)
        {
            var clone = (ADChangeElem)changes[index].Clone();
            clone.ctChangeType = ChangeType.Create;
            changes.Add(clone);
        }

        return changes;
    }
}
