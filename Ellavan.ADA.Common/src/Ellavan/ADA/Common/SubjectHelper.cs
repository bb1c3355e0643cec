/*
 * Merges subjects into one per initiator and originating server, and picks the primary subject of
 * a change. UniqueSubjects keeps each group's latest modification time and gathers the group's
 * network info without duplicates. GetPrimarySubject takes the first merged subject, or a system
 * subject when there are none. It replaces an empty server with "Unknown".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common
{
  public static class SubjectHelper
  {
    public static IList<Subject> UniqueSubjects(IEnumerable<Subject> subjects)
    {
      // The grouping key is a new Subject, so grouping follows Subject's equality and hashing. The
      // input is enumerated again below, so it must be re-enumerable.
      IList<Subject> list = subjects.GroupBy(s => new Subject {Initiator = s.Initiator, OriginatingServer = s.OriginatingServer})
                                    .Select(g => new Subject
                                                        {
                                                          Initiator = g.Key.Initiator,
                                                          OriginatingServer = g.Key.OriginatingServer,
                                                          ModificationTime = g.Max(s => s.ModificationTime)
                                                        })
                                    .ToList();

      foreach(var result in list)
      {
        foreach(var s in subjects)
        {
          // Network info is copied from each input subject whose initiator and server match the
          // merged one, compared ignoring case.
          if((s.Initiator).Equals(result.Initiator, StringComparison.OrdinalIgnoreCase) && (s.OriginatingServer).Equals(result.OriginatingServer, StringComparison.OrdinalIgnoreCase))
          {
            result.NetworkInfo.AddRange(s.NetworkInfo);
          }
        }
      }

      foreach(var result in list)
      {
        // The distinct items are copied out before Clear because Distinct is lazy and reads from
        // this same list.
        var tempList = result.NetworkInfo.Distinct().ToList();
        result.NetworkInfo.Clear();
        result.NetworkInfo.AddRange(tempList);
      }

      return list;
    }

	  internal static Subject GetPrimarySubject(IChange change)
	  {
				Subject librarySubject = null;
				var subjects = SubjectHelper.UniqueSubjects(change.ConstructedSubjects);
				if(subjects.Any())
				{
					// With several subjects, all are logged and the first in grouping order is
					// kept, which is the first pair to appear in the input.
					if(subjects.Count > 1)
					{
						Trace.TraceWarning("There are several subjects for the change");
						foreach(var subjectN in subjects)
						{
							Trace.TraceWarning(subjectN.ToString());
						}
					}
					librarySubject = subjects.First();
				}
				else
				{
					// With no subjects, a system subject is stamped with the change's own
					// modification time.
					librarySubject = Subject.CreateSystemSubject();
					librarySubject.ModificationTime = change.ModificationTime;
				}

				if (String.IsNullOrEmpty(librarySubject.OriginatingServer))
				{
					librarySubject.OriginatingServer = "Unknown";
				}

				return librarySubject;
	  }
  }
}
