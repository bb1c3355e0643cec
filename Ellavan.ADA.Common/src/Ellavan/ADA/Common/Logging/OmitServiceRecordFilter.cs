/*
 * Rejects a service record when the omit container holds either its message or its location, and
 * passes it otherwise; the container given at construction is consulted on every call.
 */
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Logging
{
    public class OmitServiceRecordFilter : IFilter<ServiceRecord>
    {
        private readonly Common.EllavanLists.IOmitContainer _omitFileContainer;

        public OmitServiceRecordFilter(Common.EllavanLists.IOmitContainer omitContainer)
        {
            _omitFileContainer = omitContainer;
        }

        public bool Filter(ServiceRecord obj)
        {
            if (_omitFileContainer.Contains(obj.Message))
            {
                return false;
            }
            return !_omitFileContainer.Contains(obj.Location);
        }
    }
}
