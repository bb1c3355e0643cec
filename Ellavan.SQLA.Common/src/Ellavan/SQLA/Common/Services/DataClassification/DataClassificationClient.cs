/*
 * Client proxy for IDataClassification in which every operation passes its arguments unchanged to
 * the Channel inherited from ClientBaseEx and returns the channel's result, with no checks,
 * retries or state of its own.
 */
using System;
using System.Collections.Generic;
using Ellavan.SQLA.Common.Services.Interfaces;
using Ellavan.SQLA.Common.Services.Common;


namespace Ellavan.SQLA.Common.Services.DataClassification
{
    public class DataClassificationClient : ClientBaseEx<IDataClassification>, IDataClassification
    {
        public void StartCollect(string moId, ICollection<ServerInfo> servers, DataClassificationConfiguration config)
        {
            Channel.StartCollect(moId, servers, config);
        }

        public ICollection<StatusInfo> GetStatus(string moId, TimeSpan delay)
        {
            return Channel.GetStatus(moId, delay);
        }

        public ICollection<TaxonomiesInfo> GetClassifications(string moId, ICollection<DocumentKey> dKeys)
        {
            return Channel.GetClassifications(moId, dKeys);
        }

        public void RemoveMo(string moId)
        {
            Channel.RemoveMo(moId);
        }
    }
}
