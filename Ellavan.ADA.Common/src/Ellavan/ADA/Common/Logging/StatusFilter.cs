using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Logging
{
    /// <summary>
    /// Written from its caller (ServiceRecordFilterFactory): passes the records whose status is one
    /// of the statuses given (Status is a set of flags).
    /// </summary>
    public class StatusFilter : IFilter<ServiceRecord>
    {
        private readonly Status _statuses;

        public StatusFilter(Status statuses)
        {
            _statuses = statuses;
        }

        public bool Filter(ServiceRecord record)
        {
            return (record.Status & _statuses) != 0;
        }
    }
}
