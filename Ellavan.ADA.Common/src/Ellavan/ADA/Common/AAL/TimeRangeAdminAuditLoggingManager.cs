/*
 * Returns the admin audit events inside a fixed From to To range for the task's domain and save
 * path.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.Exchange2010;

namespace Ellavan.ADA.Common.AAL
{
    public class TimeRangeAdminAuditLoggingManager : IAdminAuditLoggingManager
    {
        private DateTime _from;
        private DateTime _to;
        private CTaskInfo _taskInfo;

        public TimeRangeAdminAuditLoggingManager(
              CTaskInfo taskInfo
            , DateTime from
            , DateTime to)
        {
            Task_Info = taskInfo;
            From = from;
            To = to;
        }

        public DateTime From
        {
            get { return _from; }
            private set { _from = value; }
        }

        public DateTime To
        {
            get { return _to; }
            private set { _to = value; }
        }

        private CTaskInfo Task_Info
        {
            get { return _taskInfo; }
            set { _taskInfo = value; }
        }

        /// <summary>
        /// The AALEventManager is created only when enumeration starts. Each new enumeration builds
        /// a fresh one and runs the range query again. From and To are passed on as given, with no
        /// check of their order.
        /// </summary>
        public IEnumerable<AALResult._Event> GetEntries()
        {
            AALEventManager _mng = new AALEventManager(Task_Info.DomainName, Task_Info.SavePath);

            foreach (AALResult._Event _result in _mng.GetAdminAuditLogEvents(From, To))
                yield return _result;
        }
    }
}
