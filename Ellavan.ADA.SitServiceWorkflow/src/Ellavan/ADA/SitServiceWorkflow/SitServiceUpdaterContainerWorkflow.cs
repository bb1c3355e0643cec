/*
 * Runs after the per-scope workflow components and turns each scope's risk-assessment snapshot
 * files into one aggregated risk report for the container. OnComponentsExecuted builds one
 * ScopeItemState per configured scope and trims old risk files in each scope. When risk assessment
 * is licensed, ProcessScopeRiskAssessmentInformation picks each scope's snapshot and parses its
 * risks, and the results are summed by name and sent once for the container. Each scope's
 * LastProcessedDump is then saved, which is what makes the next pass incremental. ScopeItemState
 * carries each scope's state between these phases, and any failure in the pass is logged rather
 * than rethrown.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Workflow;
using System.Diagnostics;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.DirSyncMatcher.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services.NetworkTools.ActiveDirectory;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.SitServiceWorkflow
{
	public class SitServiceUpdaterContainerWorkflow : AdContainerCommonWorkflow
	{
		/// <summary>
		/// The same extension is given to both SnapshotRetention and NewSnapshotDetector, so
		/// cleanup and snapshot detection work on the same set of files.
		/// </summary>
		public const string RiskFileExtension = "xml";

		/// <summary>
		/// The timeout goes to the base constructor and is also kept here, because every component
		/// created later needs it.
		/// </summary>
		private readonly TimeSpan timeout;

		/// <summary>
		/// The matcher id is parsed from ExitCodeHelper.SitDsMatcherName twice: once as the base id
		/// and once to build the status directory path. new Guid throws FormatException if that
		/// string is not in Guid format.
		/// </summary>
		public SitServiceUpdaterContainerWorkflow(Guid containerId, string subsystemName, TimeSpan timeout) :
			base(containerId, new Guid(ExitCodeHelper.SitDsMatcherName), subsystemName,
				RepositoryHelper.ConstructStatusDirectoryPath(containerId, new Guid(ExitCodeHelper.SitDsMatcherName)),
				timeout)
		{
			this.timeout = timeout;
		}

		/// <summary>
		/// Called for each scope item, and builds its component from the shared container
		/// configuration and the stored timeout.
		/// </summary>
		protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
		{
			return WorkflowComponentsFactory.GetDefaultWorkflowComponentCreator(scopeItem, CommonContainerConfiguration,
				timeout).Create();
		}

		/// <summary>
		/// Handle workflow stop
		/// </summary>
		protected override void LogStop()
		{
		}

		protected override void OnComponentsExecuted(IEnumerable<ScopeItemWorkflowExecutionResult> results)
		{
			try
			{
				string message = "Risk assessment data calculation is disabled.";
				Trace.TraceInformation(message);
				// If either reporting or State-In-Time collection is off, the method returns
				// before any repository is opened, so neither retention nor a report happens.
				if (!CommonContainerConfiguration.ReportingSettings.Enabled ||
					!CommonContainerConfiguration.AuditSystemSettings.StateInTimeSettings.Enabled)
				{
					message = "State-In-Time data collection is disabled.";
					Trace.TraceInformation(message);
					return;
				}
				// The DRA settings from the common repository's settings directory supply
				// RisksRetentionDays for the cleanup below.
				var drss = new DraSettingsStore(RepositoryFactory.CreateCommonRepository(CommonContainerConfiguration.CommonSettings.AuditArchive).SettingsDirectory);
				var repository = drss.LoadSettings();
				// Keyed by ScopeCommonSettings. Add throws on a duplicate key, and the outer catch
				// turns that into a logged failure of the whole pass.
				var scopeRepositories = new Dictionary<ScopeCommonSettings, ScopeItemState>();
				foreach (var scopeItem in CommonContainerConfiguration.ScopeCommonSettings)
				{
					scopeRepositories.Add(scopeItem,
						CreateScopeDataInfo(scopeItem)
						);
				}

				foreach (var scopeRepository in scopeRepositories.Values)
				{
					// A cleanup failure in one scope is logged and skipped, so the other scopes
					// and the risk calculation still run.
					try
					{
						new SnapshotRetention(repository.RisksRetentionDays, RiskFileExtension)
							.RetainExceptLast(scopeRepository.GetRepository().DataRiskAssessment);
					}
					catch (Exception ex)
					{
						Trace.TraceError($"Failed to clean the data risk assessment repository: {scopeRepository.GetRepository().DataRiskAssessment ?? string.Empty}. ({ex})");
					}
				}

				// Retention runs before this license check, so old files are trimmed even when
				// risk assessment is not licensed.
				if (!CommonContainerConfiguration.CommonSettings.ProductLicenseState.RiskAssessmentEnabled)
				{
					return;
				}
				foreach (var scopeItem in scopeRepositories.Keys)
				{
					ProcessScopeRiskAssessmentInformation(scopeItem, scopeRepositories[scopeItem]);
				}
				
				// Only a new (current) snapshot counts here. If every scope fell back to its
				// previous snapshot, nothing is sent and no upload settings are saved.
				var anyProcessed = false;
				foreach (var item in scopeRepositories.Values)
				{
					if (item.GetCurrentSnapshot() != null)
					{
						anyProcessed = true;
						break;
					}
				}

				if (!anyProcessed)
				{
					Trace.TraceInformation("Aggregated risk assessment statistics does not changed.");
					return;
				}

				// Results are summed across scopes by Name using the dictionary's default
				// case-sensitive comparison. The first result for a name seeds the entry through
				// new RiskResult(riskResult); later ones add their Value and MaxValue and keep the
				// later CollectionTime. For example, 3/10 at T1 in scope A plus 2/5 at T2 > T1 in
				// scope B gives 5/15 at T2.
				var riskResults = new Dictionary<string, RiskResult>();
				foreach (var scopeDataInfo in scopeRepositories.Values)
				{
					// Risk results stay null for a scope with no usable snapshot, and that scope
					// is skipped.
					if (scopeDataInfo.GetRiskResults() != null)
						foreach (var riskResult in scopeDataInfo.GetRiskResults())
						{
							RiskResult aggregatedResult;
							if (!riskResults.TryGetValue(riskResult.Name, out aggregatedResult))
							{
								var result = new RiskResult(riskResult);
								riskResults.Add(result.Name, result);
							}
							else
							{
								aggregatedResult.Value += riskResult.Value;
								aggregatedResult.MaxValue += riskResult.MaxValue;
								if (riskResult.CollectionTime > aggregatedResult.CollectionTime)
								{
									aggregatedResult.CollectionTime = riskResult.CollectionTime;
								}
							}
						}
				}

				var drsS = new RiskReportSender(CommonContainerConfiguration.Id);
				drsS.SendReport(riskResults.Values);

				// Timestamps are saved only after SendReport returns. If sending throws, the
				// stored LastProcessedDump values stay as they were. A scope with neither a
				// current nor a previous snapshot keeps its settings file untouched.
				foreach (var item in scopeRepositories.Values)
				{
					var inStorage = new UploadSettingsStore(item.GetRepository().DataRiskAssessment);
					if (item.GetCurrentSnapshot() != null)
					{
						item.GetUploadingSettings().LastProcessedDump = item.GetCurrentSnapshot().TimeOfSnapshot;
						inStorage.SaveSettings(item.GetUploadingSettings());
					}
					else if (item.GetPreviousSnapshot() != null)
					{
						item.GetUploadingSettings().LastProcessedDump = item.GetPreviousSnapshot().TimeOfSnapshot;
						inStorage.SaveSettings(item.GetUploadingSettings());
					}
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Failed to calculate the risk assessment data for container {CommonContainerConfiguration.AuditSystemSettings.ContainerName}: {ex}");
				EventLogger.LogRecord(new ServiceRecord(string.Format(ResourceStrings.GetTertiaryText(), ex.Message), status: Status.Error, source: ProviderType.ToString()));
			}
		}

		/// <summary>
		/// Creates a scope's state holding only its STA repository from the audit archive; the
		/// other fields are filled by ProcessScopeRiskAssessmentInformation.
		/// </summary>
		ScopeItemState CreateScopeDataInfo(ScopeCommonSettings scopeItem)
		{
			var stObj = new ScopeItemState();
			stObj.SetRepository(RepositoryFactory.CreateStaRepository(
					CommonContainerConfiguration.CommonSettings.AuditArchive, scopeItem));
			return stObj;
		}

		/// <summary>
		/// The scope is incremental when upload settings load from its DataRiskAssessment folder.
		/// Incremental scopes look for a snapshot newer than LastProcessedDump; otherwise fresh
		/// settings are used and the latest snapshot is taken.
		/// </summary>
		void ProcessScopeRiskAssessmentInformation(ScopeCommonSettings scopeItem, ScopeItemState scopeRepository)
		{
			var drasS = new UploadSettingsStore(scopeRepository.GetRepository().DataRiskAssessment);
			DraUploadingSettings drusS;
			scopeRepository.SetIncremental(drasS.TryLoadSettings(out drusS));
			if (scopeRepository.IsIncremental())
			{
				scopeRepository.SetUploadingSettings(drusS);
			}
			else
			{
				scopeRepository.SetUploadingSettings(new DraUploadingSettings());
			}

			var uploader = new NewSnapshotDetector(scopeRepository.GetRepository().DataRiskAssessment, RiskFileExtension);
			if (scopeRepository.IsIncremental())
			{
				scopeRepository.SetCurrentSnapshot(
					uploader.GetNewSnapshot(scopeRepository.GetUploadingSettings().LastProcessedDump));
			}
			else
			{
				scopeRepository.SetCurrentSnapshot(uploader.GetLatestSnapshot());
			}

			if (scopeRepository.GetCurrentSnapshot() != null)
			{
				Trace.TraceInformation($"Container: {scopeItem.Name}. " +
								 $"New snapshot is located in file {scopeRepository.GetCurrentSnapshot().Name}. Risks parsing.");
				// A fresh list is assigned before parsing, so results never accumulate across
				// runs.
				scopeRepository.SetRiskResults(new List<RiskResult>());
				scopeRepository.GetRiskResults().AddRange(ReadCalculationResult(scopeRepository.GetCurrentSnapshot().Name));
			}
			else
			{
				// In incremental mode with nothing new, the latest snapshot is parsed as the
				// previous one, so the scope still contributes to the aggregate.
				if (scopeRepository.IsIncremental())
				{
					Trace.TraceInformation($"Container: {scopeItem.Name}. " +
									 "There are no new snapshots in the repository. Last processed will be used.");
					scopeRepository.SetPreviousSnapshot(uploader.GetLatestSnapshot());
					if (scopeRepository.GetPreviousSnapshot() != null)
					{
						Trace.TraceInformation(
							$"Container: {scopeItem.Name}. Last processed snapshot is located in file {scopeRepository.GetPreviousSnapshot().Name}. Risks parsing.");
						scopeRepository.SetRiskResults(new List<RiskResult>());
						scopeRepository.GetRiskResults().AddRange(ReadCalculationResult(scopeRepository.GetPreviousSnapshot().Name));
					}
					else
					{
						Trace.TraceInformation(
							$"Container: {scopeItem.Name}. There are no snapshots in repository. Risks does not changed.");
					}
				}
				else
				{
					Trace.TraceInformation(
						$"Container: {scopeItem.Name}. There are no snapshots in repository. Risks does not changed.");
				}
			}
		}

		/// <summary>
		/// Reads the file as an XML-serialized List&lt;CalculationResult&gt; and converts it with
		/// CalculationConverter.BuildRiskResults.
		/// </summary>
		IEnumerable<RiskResult> ReadCalculationResult(string fileName)
		{
			var res = CalculationConverter.BuildRiskResults(new SerializableObjectStorage<List<CalculationResult>>(fileName,
				new XmlObjectSerializer<List<CalculationResult>>()).Read());
			return res;
		}

		/// <summary>
		/// Per-scope state shared between the phases of OnComponentsExecuted. Everything except the
		/// repository starts null or false until ProcessScopeRiskAssessmentInformation sets it.
		/// </summary>
		private sealed class ScopeItemState
		{
			private Repository repository;

			private bool isIncremental;

			private DraUploadingSettings uploadingSettings;

			private SnapshotInformation currentSnapshot;

			private SnapshotInformation previousSnapshot;

			private List<RiskResult> riskResults;

			public Repository GetRepository()
			{
				return repository;
			}

			public void SetRepository(Repository value)
			{
				repository = value;
			}

			public bool IsIncremental()
			{
				return isIncremental;
			}

			public void SetIncremental(bool value)
			{
				isIncremental = value;
			}

			public DraUploadingSettings GetUploadingSettings()
			{
				return uploadingSettings;
			}

			public void SetUploadingSettings(DraUploadingSettings value)
			{
				uploadingSettings = value;
			}

			public SnapshotInformation GetCurrentSnapshot()
			{
				return currentSnapshot;
			}

			public void SetCurrentSnapshot(SnapshotInformation value)
			{
				currentSnapshot = value;
			}

			public SnapshotInformation GetPreviousSnapshot()
			{
				return previousSnapshot;
			}

			public void SetPreviousSnapshot(SnapshotInformation value)
			{
				previousSnapshot = value;
			}

			public List<RiskResult> GetRiskResults()
			{
				return riskResults;
			}

			public void SetRiskResults(List<RiskResult> value)
			{
				riskResults = value;
			}
		}
	}
}
