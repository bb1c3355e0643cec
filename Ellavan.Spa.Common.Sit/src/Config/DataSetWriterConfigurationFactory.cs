/*
 * Wraps one shared data-set writer so that events carry a container name in place of a GUID
 * string. Set replaces the GUID-to-ContainerConfiguration map under the lock policy. Each Get
 * method wraps the writer in an EventWriterExtendedStringDecorator, using the name that Convert
 * looks up, also under the lock. Before Set is called, or when an id is not in the map, the raw id
 * string is used.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Holder;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.Spa.Common.Sit.Config
{
    internal class DataSetWriterConfigurationFactory : IHolder<Dictionary<Guid, ContainerConfiguration>>
    {
        private readonly IDataSetWriter<LogEventInfo> sDataSetWriter;
        private readonly ILockPolicy sLockPolicy;
        /// <summary>
        /// Stays null until Set runs; Convert handles null by falling back to the id.
        /// </summary>
        private Dictionary<Guid, ContainerConfiguration> containerConfiguration = null;

        public DataSetWriterConfigurationFactory(IDataSetWriter<LogEventInfo> p_dataSetWriter, ILockPolicy p_lockPolicy)
        {
            sDataSetWriter = Throw.IfNullElseReturn(p_dataSetWriter, "p_dataSetWriter");
            sLockPolicy = Throw.IfNullElseReturn(p_lockPolicy, "p_lockPolicy");
        }

        public void Set(Dictionary<Guid, ContainerConfiguration> p_configuration)
        {
            using (new AutoLock(sLockPolicy))
            {
                containerConfiguration = null;
                // The caller's dictionary is kept by reference, so later edits to it show up in
                // lookups.
                containerConfiguration = p_configuration;
            }
        }

        public IDataSetWriter<LogEventInfo> GetDataSetWriterContainer(string p_itemId)
        {
            return new EventWriterExtendedStringDecorator(sDataSetWriter, Convert(p_itemId));
        }

        public IDataSetWriter<LogEventInfo> GetDataSetWriterItem(HostItemKey p_key)
        {
            // Only the container part of the key is converted; ItemValue is passed through as is.
            return new EventWriterExtendedStringDecorator(sDataSetWriter, Convert(p_key.ContainerId), p_key.ItemValue);
        }

        private string Convert(string p_guid)
        {
            string name;

            using (new AutoLock(sLockPolicy))
            {
                // With no map set, ?. stops before new Guid runs, so any string passes; once a map
                // is set, a non-GUID id makes new Guid throw FormatException.
                name = containerConfiguration?.TryGetValue(new Guid(p_guid), null)?.Name;
            }

            // Example: with a map entry for G named "Sales", G's string gives "Sales"; an unknown
            // id, or an entry whose Name is null, gives back the id itself.
            return name ?? p_guid;
        }
    }
}
