/*
 * Static helpers for finding the network locations of AD change subjects. Process runs
 * SecurityLogWorkstationQueryPolicy and then AdminAuditLogWorkstationQueryPolicy over the same
 * subjects and repository, and only when there is at least one subject. GroupByOriginatingServer,
 * which the security log policy uses, drops subjects the filter rejects and groups the rest by
 * originating server, so each server's logon database is opened once. ContainLogon checks whether
 * the subjects of every change produce formatted network info.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Data;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.LogonEventsStorage
{
	public static class LogonSessionStorageHelper
	{
		public static bool ContainLogon(IEnumerable<IChange> changes)
		{
			var subjectFormatter = new SubjectFormatter(new NetworkInfoExistenseFormatter());
			// This starts as true, so an empty changes sequence counts as containing logon info;
			// the first change whose subjects format to an empty string sets it to false and ends
			// the loop.
			var containLogon = true;
			foreach (var change in changes)
			{
				if (subjectFormatter.Format(change.ConstructedSubjects) == String.Empty)
				{
					containLogon = false;
					break;
				}
			}
			return containLogon;
		}

		public static void Process(IEnumerable<Subject> subjects, Repository.Repository repository)
		{
			Trace.TraceInformation("LogonSessionStorage.Process() called.");
			try
			{
				Trace.TraceInformation("Count of subjects to process: " + subjects.Count());

				if (subjects.Count() > 0)
				{
					Trace.TraceInformation("SubjectQueryPolicy.Process() called.");
					SecurityLogWorkstationQueryPolicy queryPolicy = new SecurityLogWorkstationQueryPolicy(repository);
					queryPolicy.QueryWorkstations(subjects);
					Trace.TraceInformation("WorkstationQueryPolicy.Process() done.");

					AdminAuditLogWorkstationQueryPolicy adminQueryPolicy = new AdminAuditLogWorkstationQueryPolicy(repository);
					adminQueryPolicy.QueryWorkstations(subjects);
				}
			}
			catch (Exception ex)
			{
				// Exceptions from either policy are traced and not rethrown; if the security log
				// policy throws, the admin audit log policy does not run.
				Trace.TraceError("Error occurred while performing network location identification for the AD objects: " + ex.ToString());
			}
			Trace.TraceInformation("LogonSessionStorage.Process() done.");
		}
		
		
		internal static IEnumerable<Subject> FilterSubjects(IEnumerable<Subject> subjects, IFilter<Subject> unresolvedFilter)
		{
			Subject subject;
			var filtered = new List<Subject>();
			foreach(var item in subjects)
			{
				subject = item;
				if (!unresolvedFilter.Filter(subject))
				{
					continue;
				}
				filtered.Add(subject);
			}
			return filtered;
		}

		internal static IDictionary<string, IList<Subject>> GroupByOriginatingServer(IEnumerable<Subject> subjects, IFilter<Subject> unresolvedFilter)
		{
			Subject subject;
			// Keys ignore case, so subjects from "DC1" and "dc1" share one list.
			var hash = new Dictionary<string, IList<Subject>>(StringComparer.OrdinalIgnoreCase);
			foreach (var item in subjects)
			{
				subject = item;
				if (!unresolvedFilter.Filter(subject))
				{
					continue;
				}
				ClassifyLogonSessionBySubjectType(subject, hash);
			}
			return hash;
		}
		
		private static void ClassifyLogonSessionBySubjectType(Subject subject, IDictionary<string, IList<Subject>> serverHash)
		{
			// Subjects with a null or empty originating server are left out of every group.
			if (String.IsNullOrEmpty(subject.OriginatingServer))
			{
				return;
			}
			if (!serverHash.ContainsKey(subject.OriginatingServer))
			{
				serverHash.Add(subject.OriginatingServer, new List<Subject>());
			}
			serverHash[subject.OriginatingServer].Add(subject);
		}
	}
}
