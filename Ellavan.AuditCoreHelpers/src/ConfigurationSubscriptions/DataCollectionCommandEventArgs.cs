/*
 * Event arguments carrying the DataCollectionCommand a policy built from a config-server change.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public class DataCollectionCommandEventArgs : EventArgs
    {
        public DataCollectionCommand Command { get; private set; }

        public DataCollectionCommandEventArgs(DataCollectionCommand command)
        {
            Command = command;
        }
    }
}
