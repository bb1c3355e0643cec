/*
 * Holds one batch of items and whether more may follow. BatchProvider fills Data up to its batch
 * size and sets MoreData only when the batch came back full.
 */
using System.Collections.Generic;

namespace Ellavan.CoreTransport.Services.Logs.Providers.Batch
{
    public class BatchedResponse<T> : IBatchedResponse<T>
    {
        private ICollection<T> _data = new List<T>();
        private bool _moreData;

        public ICollection<T> Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        public bool MoreData
        {
            get
            {
                return _moreData;
            }
            set
            {
                _moreData = value;
            }
        }
    }
}
