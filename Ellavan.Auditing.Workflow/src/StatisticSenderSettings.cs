/*
 * Holds the time statistics were last sent, which reads DateTime.MinValue until set, and renders
 * it as LastSendTime= followed by an ISO 8601 timestamp.
 */
using System;
using Ellavan.Common.Services.Time;

namespace Ellavan.Auditing.Workflow
{
    public class StatisticSenderSettings
    {
        private DateTime lastSendTime = DateTime.MinValue;

        public DateTime LastSendTime { get => lastSendTime;
            set => lastSendTime = value; }

        public override string ToString()
        {
            string result = "LastSendTime=" + DateTimeFunctions.DateTimeToIso8601String(LastSendTime) + "";
            return result;
        }
    }
}
