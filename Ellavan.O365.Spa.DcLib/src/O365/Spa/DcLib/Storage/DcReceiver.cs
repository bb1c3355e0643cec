/*
 * Specialises a generic document receiver base for sources grouped into source sets by URL scheme
 * and server. Construction stores settings, a source selector and an omit rule, builds the
 * empty-source and reconsume policies, and subscribes an internal recorder to the receiver's own
 * error event. Each Consume call refreshes sources, taxonomies and feed consumers when forced or
 * when an interval has passed. It prunes old data on a second interval and then runs both
 * policies. Errors raised with Error severity flow through the event into the base error list,
 * keyed by URL.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ixdevo;
using Ellavan.Common.SitLib.Utils;
using Ellavan.O365.Spa.DcLib.Core;
using Ellavan.O365.Spa.DcLib.Ixdevo;

namespace Ellavan.O365.Spa.DcLib.Storage
{
	public partial class DcReceiver : DcReceiverBase<Document, ContainerStat, ISpDocumentQuery, ErrorTarget>, ISpDcReceiver
	{
		/// <summary>
		/// Filters source names in ConvertToSourceSets; a rejected name never reaches a SourceSet.
		/// </summary>
		private readonly ISpSourceSelector sourceSelector;

		private readonly ISpDocumentOmit documentOmit;

		/// <summary>
		/// Replaced by UpdateSettings; the base reads it through the Settings property.
		/// </summary>
		private SpDcReceiverSettings settings;

		public DcReceiver(IIxdevoService3<Document, ContainerStat> ndcs, string path, DcReceiverConfiguration config, ILog trace)
			: base(ndcs, path, trace)
		{
			documentOmit = NeverOmit.Instance;
			UpdateSettings(config.Settings);
			sourceSelector = config.SourceSelector;
			// Only a non-null validator replaces the one the base already holds.
			if (config.IxdevoVersionValidator != null)
			{
				versionValidator = config.IxdevoVersionValidator;
			}
			documentOmit = config.DocumentOmit;
			// Both policies take this receiver and are built only after settings, selector and
			// omit rule are assigned.
			emptySourcePolicy = new EmptySourcePolicy(this);
			reconsumePolicy = new ReconsumePolicy(this);
			// Subscribes the recorder that turns Error-severity events into base errors.
			RegisterErrorRecorder();
		}

		/// <summary>
		/// Same setup steps as the constructor above, but the base is built without a path.
		/// </summary>
		public DcReceiver(IIxdevoService3<Document, ContainerStat> ndcs, DcReceiverConfiguration config, ILog trace)
			: base(ndcs, trace)
		{
			documentOmit = NeverOmit.Instance;
			UpdateSettings(config.Settings);
			sourceSelector = config.SourceSelector;
			if (config.IxdevoVersionValidator != null)
			{
				versionValidator = config.IxdevoVersionValidator;
			}
			documentOmit = config.DocumentOmit;
			emptySourcePolicy = new EmptySourcePolicy(this);
			reconsumePolicy = new ReconsumePolicy(this);
			RegisterErrorRecorder();
		}

		/// <summary>
		/// Errors are grouped by URL, compared ordinally, with a null URL treated as empty.
		/// </summary>
		protected override IEqualityComparer<ErrorTarget> ErrorTargetComparer => global::Ellavan.O365.Spa.DcLib.Storage.ErrorTarget.Comparer;

		/// <summary>
		/// Returns one query whose URL and id are a fresh GUID on every read and whose Classify
		/// does nothing.
		/// </summary>
		protected override IEnumerable<ISpDocumentQuery> GetRefreshQueries()
		{
			return new ISpDocumentQuery[1]
			{
				new RandomDocumentQuery()
			};
		}

		/// <summary>
		/// A null URL compares equal to an empty one, so every common error lands on the same
		/// target.
		/// </summary>
		protected override ErrorTarget MakeCommonTarget()
		{
			return new ErrorTarget(null);
		}

		public event DcReceiveErrorEventHandler DcReceiveErrorEvent;

		protected override DcReceiverSettingsBase Settings => settings;

		protected override IEqualityComparer<SourceSet> SourceSetComparer => SourceSetEqualityComparer.Instance;

		protected override IEqualityComparer<Taxonomy> TaxonomyComparer => TaxonomyEqualityComparer.Instance;

		/// <summary>
		/// A new comparer is built on each access, on top of the source set comparer.
		/// </summary>
		protected override IEqualityComparer<FeedConsumer> FeedConsumerComparer => new FeedConsumerEqualityComparer(SourceSetComparer);

		/// <summary>
		/// Both adapters below pass URLs through OrdinalStringComparer.Normalize before they are
		/// compared with this comparer.
		/// </summary>
		protected override IEqualityComparer<string> DocumentUrlComparer => OrdinalStringComparer.Instance;

		protected override DcReceiverBase<Document, ContainerStat, ISpDocumentQuery, ErrorTarget>.IDocumentAdapter<Document> DocumentAdapter => DocumentRecordAdapter.Instance;

		protected override DcReceiverBase<Document, ContainerStat, ISpDocumentQuery, ErrorTarget>.IDocumentAdapter<ISpDocumentQuery> DocumentQueryAdapter => QueryRecordAdapter.Instance;

		/// <summary>
		/// Can be called after construction; it swaps the settings and recomputes the read page
		/// size from them.
		/// </summary>
		public void UpdateSettings(SpDcReceiverSettings settings)
		{
			this.settings = settings;
			SetReadPageSize();
		}

		protected override bool Consume()
		{
			// The timestamp and force flag are set only after ReadSources and UpdateSourceSets
			// return, so if either throws, the next call tries again.
			if (forceSrcUpdate || CheckIntervalPass(lastSourceUpdate, Settings.SourceListUpdateInterval))
			{
				trace.Info($"Checking update of Source sets ({lastSourceUpdate}, {forceSrcUpdate}) ...");
				UpdateSourceSets(ndcs.ReadSources(ict));
				lastSourceUpdate = DateTime.UtcNow;
				forceSrcUpdate = false;
				// The version check and the remaining steps run only after the source sets have
				// been replaced.
				CheckIxdevoVersion();
				UpdateFeedConsumers();
				trace.Info("Checking update of Taxonomies ...");
				UpdateTaxonomies(ndcs.ReadTaxonomies(ict));
				trace.Info("Checking Source sets to Remove ... ");
				CleanUpSourceSets(Settings.DocumentRemoveBatchSize);
			}
			if (CheckIntervalPass(lastOldDataDelete, Settings.OldDataDeleteInterval))
			{
				trace.Info($"Found out expired old data to handle ({lastOldDataDelete}) ...");
				// The cutoff is the current UTC time minus OldDataRetention, so a 7-day retention
				// targets data older than seven days, in batches of DocumentRemoveBatchSize.
				CleanUp(DateTime.UtcNow - Settings.OldDataRetention, Settings.DocumentRemoveBatchSize);
				trace.Info("Removed expired old data.");
				lastOldDataDelete = DateTime.UtcNow;
			}
			// Both policies run on every call over the current source set keys, the reconsume
			// policy first, and the method returns true when either of them returns true.
			bool flag = false;
			bool item = false;
			item |= reconsumePolicy.Execute(sourceSetToSources.Keys);
			flag |= emptySourcePolicy.Execute(sourceSetToSources.Keys);
			if (!flag)
			{
				trace.Info("Tag consume process is done");
			}
			else
			{
				trace.Info("Tag consume process has unresolved items");
			}
			if (!item)
			{
				trace.Debug("Source clean process is done");
			}
			else
			{
				trace.Debug("Source clean process has unresolved items");
			}
			return flag || item;
		}

		/// <summary>
		/// Groups accepted sources by the scheme and server of their name, so two sources differing
		/// only in path share one SourceSet. Example: five sources, one with a type other than 300,
		/// one rejected by the selector and one whose name is not a valid URI, give 2/5 added.
		/// </summary>
		protected override IDictionary<SourceSet, HashSet<int>> ConvertToSourceSets(IEnumerable<Source> sources)
		{
			Dictionary<SourceSet, HashSet<int>> dictionary = new Dictionary<SourceSet, HashSet<int>>(SourceSetComparer);
			int sourceCount = 0;
			int addedCount = 0;
			foreach (Source source in sources)
			{
				sourceCount++;
				try
				{
					// A missing type is accepted; any type other than 300 is skipped without a log
					// line.
					if (source.Type.HasValue && source.Type.Value != 300)
					{
						continue;
					}
					if (!sourceSelector.Check(source.Name))
					{
						trace.Debug("Source rejected by selector: " + source.Name);
						continue;
					}
					// new Uri throws on a name that is not an absolute URI; the catch below logs
					// it and raises a common error, and the loop moves on to the next source.
					SourceSet key = new SourceSet(new Uri(source.Name).GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped));
					if (!dictionary.TryGetValue(key, out HashSet<int> value))
					{
						value = new HashSet<int>();
						dictionary.Add(key, value);
					}
					// HashSet drops a duplicate id, but addedCount still counts it.
					value.Add(source.Id);
					addedCount++;
				}
				catch (Exception ex)
				{
					trace.Error($"Source with invalid URL is found. Id: {source.Id}, URL: {source.Name}, Type: {source.Type}.  Skipping this Source. Error: {ex}.");
					RaiseDcReceiveCommonErrorEvent(SeverityLevel.Error, ex);
				}
			}
			trace.Info($"Found out {addedCount}/{sourceCount} sources are added for handling SourceSets = {dictionary.Count}.");
			return dictionary;
		}

		/// <summary>
		/// Virtual; the default raises the event to all subscribers, including the recorder
		/// subscribed in the constructor.
		/// </summary>
		protected virtual void RaiseDcReceiveErrorEvent(string scUrl, SeverityLevel severity, Exception ex) => this.DcReceiveErrorEvent?.Invoke(this, scUrl, severity, ex);

		private void RegisterErrorRecorder()
		{
			DcReceiveErrorEvent += (object sender, string url, SeverityLevel severity, Exception ex) =>
			{
				// Other severities reach only external subscribers; only Error severity is
				// recorded in the base, under the event's URL.
				if (severity == SeverityLevel.Error)
				{
					base.AddError(new ErrorTarget(url), ex);
				}
			};
		}

		private sealed class QueryRecordAdapter : DcReceiverBase<Document, ContainerStat, ISpDocumentQuery, ErrorTarget>.IDocumentAdapter<ISpDocumentQuery>
		{
			public static readonly DcReceiverBase<Document, ContainerStat, ISpDocumentQuery, ErrorTarget>.IDocumentAdapter<ISpDocumentQuery> Instance = new QueryRecordAdapter();

			public string GetDocumentId(ISpDocumentQuery query)
			{
				return query.DocumentId;
			}

			public string GetDocumentUrl(ISpDocumentQuery query)
			{
				return OrdinalStringComparer.Normalize(query.DocumentUrl);
			}
		}

		/// <summary>
		/// Per-source-set state holding a classifications updater bound to the receiver and set,
		/// plus a dirty flag read and written through its accessors.
		/// </summary>
		private sealed class SourceConsumer : DcReceiverBase<Document, ContainerStat, ISpDocumentQuery, ErrorTarget>.ConsumerState
		{
			private readonly DcReceiverBase<Document, ContainerStat, ISpDocumentQuery, ErrorTarget>.ClassificationsUpdater classificationsUpdater;

			private bool dirtyFlag;

			public SourceConsumer(DcReceiver receiver, SourceSet sourceSet)
			{
				classificationsUpdater = new DcReceiverBase<Document, ContainerStat, ISpDocumentQuery, ErrorTarget>.ClassificationsUpdater(receiver, sourceSet);
			}

			public int GetClassificationCount()
			{
				return GetClassificationsUpdater().Count;
			}

			public DcReceiverBase<Document, ContainerStat, ISpDocumentQuery, ErrorTarget>.ClassificationsUpdater GetClassificationsUpdater()
			{
				return classificationsUpdater;
			}

			public bool GetDirtyFlag()
			{
				return dirtyFlag;
			}

			public void SetDirtyFlag(bool value)
			{
				dirtyFlag = value;
			}

			public void ClearClassifications()
			{
				GetClassificationsUpdater().Clear();
			}
		}

		private sealed class DocumentRecordAdapter : DcReceiverBase<Document, ContainerStat, ISpDocumentQuery, ErrorTarget>.IDocumentAdapter<Document>
		{
			public static readonly DcReceiverBase<Document, ContainerStat, ISpDocumentQuery, ErrorTarget>.IDocumentAdapter<Document> Instance = new DocumentRecordAdapter();

			public string GetDocumentId(Document document)
			{
				// A document without a UniqueId gets a null id rather than an empty string.
				if (!document.UniqueId.HasValue)
				{
					return null;
				}
				return document.UniqueId.Value.ToString();
			}

			public string GetDocumentUrl(Document document)
			{
				return OrdinalStringComparer.Normalize(document.Url);
			}
		}

		/// <summary>
		/// Default omit rule held until the configured one is assigned; it keeps every URL.
		/// </summary>
		private sealed class NeverOmit : ISpDocumentOmit
		{
			public static readonly NeverOmit Instance = new NeverOmit();

			public bool IsOmitted(string url)
			{
				return false;
			}
		}

		private sealed class RandomDocumentQuery : ISpDocumentQuery, IDocumentQuery
		{
			/// <summary>
			/// Each read yields a new GUID, so two reads of the same query differ.
			/// </summary>
			public string DocumentUrl => Guid.NewGuid().ToString();

			public string DocumentId => Guid.NewGuid().ToString();

			public DateTime TimeStamp => DateTime.UtcNow;

			public void Classify(ICollection<Taxonomy> taxonomies)
			{
			}
		}
	}
}
