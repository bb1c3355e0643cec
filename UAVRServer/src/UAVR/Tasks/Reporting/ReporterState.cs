/*
 * Serializable holder for two nullable timestamps, each null until assigned.
 */
using System;

namespace UAVR.Tasks.Reporting
{
    [Serializable]
    public class ReporterState
    {
        public DateTime? lastMailingTime;
        public DateTime? lastSessionTime;
    }
}
