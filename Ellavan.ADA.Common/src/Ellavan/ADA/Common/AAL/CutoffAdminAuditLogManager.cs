/*
 * Reads Exchange admin audit events from log files lazily, stops at a cutoff event, and then
 * writes a resume marker into the shared settings object. On the first enumeration, the settings'
 * TimeWritten picks which files to read, and Identity marks where to stop. After the pass,
 * TimeWritten, EventDate and Identity are overwritten from the first event that was yielded, not
 * the final one.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.ADA.Common.Settings;

namespace Ellavan.ADA.Common.AAL
{
    public class CutoffAdminAuditLogManager : IAdminAuditLoggingManager
    {
        private readonly CTaskInfo m_taskInfo;
        private readonly AdminAuditLogCollectionSettings m_settings;
        /// <summary>
        /// Filled on the first enumeration and reused afterwards, so later passes read the same
        /// files even after TimeWritten has moved.
        /// </summary>
        private List<string> m_classicFileList;

        public CutoffAdminAuditLogManager(CTaskInfo taskInfo, AdminAuditLogCollectionSettings settings)
        {
            m_taskInfo = taskInfo;
            m_settings = settings;
        }

        /// <summary>
        /// Возвращает записи админ аудита Exchange
        /// Идея в том, что бы не задавать кол-во записей, которые нужно вернуть,
        /// а просто зачерпнуть их, думая, что ничего не останется.
        /// в связи с этим их нельзя брать по индексу, а приходится перебирать все записи
        /// </summary>
        public IEnumerable<AALResult._Event> GetEntries()
        {
            var _mng = new AALEventManager(m_taskInfo.DomainName, m_taskInfo.SavePath);
            AALResult._Event lastEvent = null;

            if (m_classicFileList == null)
                m_classicFileList = _mng.GetFilesByTimeWritten(m_settings.TimeWritten, DateTime.MaxValue, false);

            foreach (var aalResult in _mng.GetAalEventsFromFiles(m_classicFileList))
            {
                // With no Identity stored there is no cutoff, so every event is yielded and only
                // the first is kept for the marker.
                if (string.IsNullOrEmpty(m_settings.Identity))
                {
                    if(lastEvent == null)
                        lastEvent = aalResult;

                    yield return aalResult;
                    continue;
                }

                if (aalResult.Identity != m_settings.Identity)
                {
                    if (lastEvent == null)
                        lastEvent = aalResult;

                    yield return aalResult;
                    continue;
                }
                // An event whose Identity equals the stored one ends the pass. With Identity B and
                // events A1, A2, B, C, the caller gets A1 and A2, and the settings take A1's
                // values.
                if (lastEvent != null)
                {
                    m_settings.TimeWritten = lastEvent.TimeWritten;
                    m_settings.EventDate = lastEvent.RunDate;
                    m_settings.Identity = lastEvent.Identity;
                }
                yield break;
            }

            // Reached only if the caller enumerates to the end. Leaving the loop early skips this
            // and leaves the settings unchanged.
            if (lastEvent != null)
            {
                m_settings.TimeWritten = lastEvent.TimeWritten;
                m_settings.EventDate = lastEvent.RunDate;
                m_settings.Identity = lastEvent.Identity;
            }
        }
    }
}
