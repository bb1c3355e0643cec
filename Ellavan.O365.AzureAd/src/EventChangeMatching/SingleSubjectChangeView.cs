/*
 * Splits one audit change container into AzureAdChange records that each carry a single merged
 * Subject. РазнестиПоСабжектам first regroups subjects in place, per detail for ModifyProperty and
 * at change level otherwise, merging entries that share Initiator and OriginatingServer. For
 * ModifyProperty, details are bucketed by subject and each bucket becomes a copy of the change,
 * while details left without a subject share one extra copy. For other actions, several subjects
 * give one copy per subject, and zero or one subject returns the original item. ApplyView mutates
 * the container it is given.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ellavan.O365.AzureAdAuditDataModel;
using Ellavan.O365.AzureAd.AuditDataModelServices;



namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    internal class SingleSubjectChangeView
    {
        //в большинстве случаев s e.Change.Subjects.Count будет равно 1, но
        //например MailboxLogin обрабатывается не по одному документу для каждого
        //user-агента, а по документу, где в Client(.Ip/+-UserAgent) написаны сразу все. Поэтому сразу же
        //надо разбить его на несколько документов, каждый для какого-то user-агента.
        public Collection<AzureAdChange> ApplyView(ChangeContainer e)
        {
            Collection<AzureAdChange> col = new Collection<AzureAdChange>();
            // Must run before the branches below, which read the regrouped Subjects collections of
            // the change and of its details.
            РазнестиПоСабжектам(e);
            if (e.Change.Item.Action == ActionType.ModifyProperty)
            {
                // One change per bucket; a detail listed under several subjects is added to each
                // of their changes.
                foreach (var dp in РазложитьИзменениеПоСабжекту(e))
                {
                    var NewChange = AzureAdChangeServices.CopyWithoutDetailsAndSubject(e.Change.Item);
                    NewChange.ChangeDetails.AddRange(dp.Value);
                    dp.Key.CopyTo(NewChange.Subject);
                    col.Add(NewChange);
                }

                // Created lazily, so at most one extra change is produced, and only when some
                // detail has no subject.
                AzureAdChange ExchangeChange = null;
                foreach (SubjectContainer<AzureAdChangeDetail> cd in e.Details)
                {
                    if (!cd.Subjects.Any())
                    {
                        if (ExchangeChange == null)
                        {
                            ExchangeChange = AzureAdChangeServices.CopyWithoutDetailsAndSubject(e.Change.Item);
                            // This change has no subject of its own, so it keeps the subject
                            // already on the original item.
                            e.Change.Item.Subject.CopyTo(ExchangeChange.Subject);
                        }
                        ExchangeChange.ChangeDetails.Add(cd.Item);
                    }
                }
                if (ExchangeChange != null)
                    col.Add(ExchangeChange);
            }
            else if (e.Change.Subjects.Count > 1)
            {
                // Each copy carries one subject, and no details are added back to it here.
                foreach (var s in e.Change.Subjects)
                {
                    AzureAdChange NewChange = AzureAdChangeServices.CopyWithoutDetailsAndSubject(e.Change.Item);
                    s.CopyTo(NewChange.Subject);
                    col.Add(NewChange);
                }
            }
            else
            {
                // With zero or one subject the original item itself is returned, not a copy; with
                // zero, its existing Subject is left as it is.
                if (e.Change.Subjects.Any())
                {
                    e.Change.Subjects.First().CopyTo(e.Change.Item.Subject);
                }
                col.Add(e.Change.Item);
            }
            return col;
        }



        /// <summary>
        /// Details are grouped only when their Subject keys compare equal under Subject's own
        /// equality as a dictionary key.
        /// </summary>
        private static IDictionary<Subject, List<AzureAdChangeDetail>> РазложитьИзменениеПоСабжекту(ChangeContainer e)
        {
            Dictionary<Subject, List<AzureAdChangeDetail>> Dict = new Dictionary<Subject, List<AzureAdChangeDetail>>();
            foreach (var detail in e.Details)
            {
                foreach (Subject subj in detail.Subjects)
                {
                    if (!Dict.ContainsKey(subj))
                    {
                        Dict.Add(subj, new List<AzureAdChangeDetail> {detail.Item});
                    }
                    else
                    {
                        Dict[subj].Add(detail.Item);
                    }
                }
            }
            return Dict;
        }

        /// <summary>
        /// Each subjects collection is replaced in place rather than reassigned, since
        /// SubjectContainer exposes it read-only.
        /// </summary>
        private static void РазнестиПоСабжектам(ChangeContainer e)
        {
            if (e.Change.Item.Action == ActionType.ModifyProperty)
            {
                foreach (SubjectContainer<AzureAdChangeDetail> cd in e.Details)
                {
                    // The helper returns a finished list built from cd.Subjects, so clearing the
                    // source afterwards is safe; clearing first would leave nothing to regroup.
                    var oldSubjects = РазнестиПоИнициаторуИПорту(cd.Subjects);
                    cd.Subjects.Clear();
                    oldSubjects.ForEach(s => cd.Subjects.Add(s));
                }
            }
            else
            {
                var oldSubjects = РазнестиПоИнициаторуИПорту(e.Change.Subjects);
                e.Change.Subjects.Clear();
                oldSubjects.ForEach(s => e.Change.Subjects.Add(s));
            }
        }

        /// <summary>
        /// Example: subjects A/X at 10:00, A/X at 10:05 and B/X give two subjects, A/X at 10:05 and
        /// B/X at its own time, each holding the NetworkInfo of its sources.
        /// </summary>
        private static List<Subject> РазнестиПоИнициаторуИПорту(
            IEnumerable<Subject> e)
        {

            var NewSubjectCollection = e.GroupBy(cfg=> new Subject
            {
                Initiator = cfg.Initiator,
                OriginatingServer = cfg.OriginatingServer
            }).Select(kv => new Subject
            {
                Initiator = kv.Key.Initiator,
                OriginatingServer = kv.Key.OriginatingServer,
                ModificationTime = kv.Max(id => id.ModificationTime)
            }).ToList();

            foreach (Subject ns in NewSubjectCollection)
            {
                foreach (Subject ns2 in e)
                {
                    // Uses case-insensitive matching, and instance Equals requires Initiator and
                    // OriginatingServer to be non-null on every input subject.
                    if (ns2.Initiator.Equals(ns.Initiator, StringComparison.OrdinalIgnoreCase) &&
                        ns2.OriginatingServer.Equals(ns.OriginatingServer, StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (NetworkInfo nInfo in ns2.NetworkInfo)
                        {
                            ns.NetworkInfo.Add(nInfo);
                        }
                    }
                }
            }

            foreach (Subject s in NewSubjectCollection)
            {
                // Drops duplicates, judged by NetworkInfo's own equality, that were gathered from
                // several source subjects.
                var newNetworkInfo = s.NetworkInfo.Distinct().ToList();
                s.NetworkInfo.Clear();
                newNetworkInfo.ForEach(nw => s.NetworkInfo.Add(nw));
            }

            return NewSubjectCollection;
        }
    }
}
