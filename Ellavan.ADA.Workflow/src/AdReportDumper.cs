/*
 * Replays a stored Active Directory change dump into the audit archive. DumpReport opens the
 * repository for the configured archive and scope and looks for the dump file in its real-time
 * directory. If the file is there, it loads every change, keeps only those that have subjects and
 * no system subject, and hands them to SaveChanges. SaveChanges pushes them through a real-time
 * transaction handler over a buffer in the archive directory. Any exception is traced as an error
 * and swallowed, so callers never see a failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryChangesServices;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

internal sealed class AdReportDumper
{
	private readonly ScopeCommonSettings scopeSettings;

	private readonly CommonSettings commonSettings;

	private readonly AuditSystemCommonSettings auditSystemSettings;

	private readonly DateTime startTime;

	public AdReportDumper(ScopeCommonSettings scopeSettings, CommonSettings commonSettings, AuditSystemCommonSettings auditSystemSettings)
	{
		this.scopeSettings = scopeSettings;
		this.commonSettings = commonSettings;
		this.auditSystemSettings = auditSystemSettings;
		// Captured once at construction; SaveChanges passes it to the buffer, so everything this
		// instance writes shares this timestamp.
		startTime = DateTime.UtcNow;
	}

	public void DumpReport()
	{
		try
		{
			Trace.TraceInformation(ResourceStrings.LookupString(2110822670) + UntranslatableRes.AdReportDumpFileName + ResourceStrings.LookupString(2110817272));
			Repository repository = RepositoryFactory.CreateStaRepository(commonSettings.AuditArchive, scopeSettings);
			List<IChange> list = new List<IChange>();
			string text = Path.Combine(repository.RealTimeDirectory, UntranslatableRes.AdReportDumpFileName);
			if (File.Exists(text))
			{
				Trace.TraceInformation(ResourceStrings.LookupString(2110822765) + UntranslatableRes.AdReportDumpFileName + ResourceStrings.LookupString(2110817272));
				// The whole dump is read into memory so its count can be traced before filtering.
				List<ADChangeElem> dumpedChanges = new ActiveDirectoryChangesStorage(text, long.MaxValue).Load().ToList();
				Trace.TraceInformation(ResourceStrings.LookupString(2110822733), UntranslatableRes.AdReportDumpFileName, dumpedChanges.Count);
				foreach (ADChangeElem item in dumpedChanges)
				{
					// A change with no subjects is dropped, as is one where any subject is a
					// system subject; for example, subjects {user, system} are skipped.
					if (item.Subjects.Any() && !item.Subjects.Any((Subject s) => s.IsSystem()))
					{
						list.Add(item);
					}
				}
				Trace.TraceInformation(ResourceStrings.LookupString(2110822814), UntranslatableRes.AdReportDumpFileName, list.Count);
				SaveChanges(repository, list);
				Trace.TraceInformation(ResourceStrings.LookupString(2110822876) + UntranslatableRes.AdReportDumpFileName + ResourceStrings.LookupString(2110817272));
			}
			Trace.TraceInformation(ResourceStrings.LookupString(2110822850));
		}
		catch (Exception ex)
		{
			Trace.TraceError(ResourceStrings.LookupString(2110822415), UntranslatableRes.AdReportDumpFileName, ex);
		}
	}

	private void SaveChanges(Repository repository, IEnumerable<IChange> changes)
	{
		string auditArchiveDirectory = repository.AuditArchiveDirectory;
		RealTimeTransactionHandler realTimeTransactionHandler = new RealTimeTransactionHandler(ConveyorFactoryHelper.CreateBuffer<ADChangeElem>(auditArchiveDirectory, startTime, eSessionProvider.ActiveDirectory));
		IEnumerable<IChange> objects = changes;
		realTimeTransactionHandler.Process(objects);
	}
}
