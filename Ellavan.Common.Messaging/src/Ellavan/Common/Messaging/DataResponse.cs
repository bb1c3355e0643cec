/*
 * Result of one handler call: an optional IACNode payload and a MoreData flag. When MoreData is
 * true, TransportMessageDispatcher keeps the session open for a further request.
 */
using Ellavan.AuditCore;

namespace Ellavan.Common.Messaging
{
    public class DataResponse
    {
        private readonly IACNode _data;
        private readonly bool _moreData;

        public DataResponse( IACNode data = null, bool moreData = false )
        {
            _data = data;
            _moreData = moreData;
        }

        public IACNode Data
        {
            get
            {
                return _data;
            }
        }

        public bool MoreData
        {
            get
            {
                return _moreData;
            }
        }
    }
}
