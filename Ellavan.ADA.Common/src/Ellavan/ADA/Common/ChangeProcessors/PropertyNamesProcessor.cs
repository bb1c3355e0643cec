/*
 * Runs property-name processing on the change list through a builder created once per processor
 * for the given domain. It passes the rename omit flag, which defaults to true, and false as the
 * third argument.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory.ActiveDirectoryConnection;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public class PropertyNamesProcessor : IChangesProcessor
    {
        private ADChangeBuilder _changeBuilder;

        bool _processOmitOnRename;

        public PropertyNamesProcessor(string domainName, bool processOmitOnRename = true)
        {
            _changeBuilder = new ADChangeBuilder(domainName);
            _processOmitOnRename = processOmitOnRename;
        }

        public void ProcessChanges(IList<IChange> changes)
        {
            _changeBuilder.ProcessPropNames(changes as ADChanges, _processOmitOnRename, false);
        }
    }
}
