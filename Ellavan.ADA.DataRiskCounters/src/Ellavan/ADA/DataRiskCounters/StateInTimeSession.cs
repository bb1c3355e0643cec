/*
 * Serializable holder for a session id and a session timestamp; both keep their type defaults
 * until they are set.
 */
using System;

namespace Ellavan.ADA.DataRiskCounters
{
    [Serializable]
    public class StateInTimeSession
    {
        private Guid _sessionId;
        private DateTime _sessionDateTime;
        public Guid SessionId { get => _sessionId; set => _sessionId = value; }
        public DateTime SessionTime { get => _sessionDateTime; set => _sessionDateTime = value; }
    }

}
