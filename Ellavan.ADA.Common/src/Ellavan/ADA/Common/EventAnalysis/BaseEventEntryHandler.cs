using System;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.Tagging;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.EventAnalysis
{
    public abstract class BaseEventEntryHandler : IEventEntryHandler
    {
        public abstract void ProcessEvent(ELEntry entry);

        #region Private methods

        protected static string GetNameFromEvent(ELEntry entry)
        {
            return AD_Utils.GetEllaVanCapitalizedUserName (Utils.CharacterEscaper.UnescapeString (string.Format (@"{0}\{1}", entry.m_domain, entry.m_user)));
        }

        /// <summary>
        /// Records who changed the property (latest event time per name), on which domain
        /// controllers, and the change time; it also updates or adds the matching Subject.
        /// </summary>
        protected static void ADUpdateWhoWhen(ADChangeDetails adcd, ELEntry ele, string name)
        {
            DateTime whoIsTheCulprit = DateTime.MinValue;
            TraceHelper.TraceVerbose ("ADUpdateWhoWhen");
            TraceHelper.TraceVerbose ("ele.m_dt = {0}", ele.m_dt.ToString ());
            TraceHelper.TraceVerbose ("propName  = {0}", adcd.strPropName_Full);
                        
            // user name of the modified property instance
            {
                // if actor is already assigned to processed modified property
                if (adcd.hWhoChanged.Contains (name))
                {
                    whoIsTheCulprit = (DateTime)adcd.hWhoChanged[name];
                    TraceHelper.TraceVerbose ("hWhoChanged[name] = {0}", whoIsTheCulprit.ToString ());
                }

                // if culprit time in snapshot is less than event time
                if(whoIsTheCulprit < ele.m_dt)
                    // if for sure that snapshot's contents are old, than they will be overwrited with event information
                {
                    adcd.hWhoChanged[name] = ele.m_dt; // set modified property actor and startup time equal to event info
                    TraceHelper.TraceVerbose("set hWhoChanged for name = {0}", name);
                }
            }

            if (adcd.hWhereChanged.ContainsKey (name))
            {
                var where = (System.Collections.Generic.List<string>)adcd.hWhereChanged[name];

                // Domain controllers are kept per actor without duplicates.
                if (!where.Contains (ele.DomainControllerName))
                    where.Add (ele.DomainControllerName);
            }
            else
            {
                var where = new System.Collections.Generic.List<string> ();
                where.Add (ele.DomainControllerName);
                adcd.hWhereChanged.Add (name, where);
            }

            // ww_timespamp
            if(adcd.ww_timespamp < ele.m_timestamp) // if startup time information is older than the event ones
            {
                adcd.ww_timespamp = ele.m_timestamp; // seet it to event
                adcd.when = ele.m_dt;
            }

            // subjects and multiple modifications
            bool isMultipleModifications = false;
            // A Subject is matched only when this actor already had a time before this call.
            // Otherwise a new Subject is always added.
            if (whoIsTheCulprit != DateTime.MinValue)
            {
                foreach (Subject subject in adcd.Subjects)
                {
                    // Subject - who performs change to the object at active directory
                    // concerns to actor and domain controller where operation has been performed
                    if (subject.Initiator.EqualsCaseInsensitive (name) && // compare actor that performed event and who is currently changed property
                        subject.OriginatingServer.EqualsCaseInsensitive (ele.DomainControllerName))
                        // compare domain controller that was involved in event
                    {
                        // The stored culprit time, not the event time, is copied to the Subject.
                        if (subject.ModificationTime < whoIsTheCulprit) // this appears when there at least two different time that contained at culpritTime variable and at the subject.ModificationTime
                            // if modification time is bigger that it should be actor name and modification time is different
                                {
                            subject.LogonId = !String.IsNullOrEmpty (ele.LogonId) ? // set process id (logon id) that was retrieved from event or set to zero
                                         Convert.ToInt64 (ele.LogonId, 16) : 0;
                            subject.ModificationTime = whoIsTheCulprit;
                        }

                        isMultipleModifications = true;
                    }
                }
            }

            if (!isMultipleModifications)
            {
                adcd.Subjects.Add(WorkstationHelper.CreateSubject(ele));
            }
        }

        #endregion
    }
}
