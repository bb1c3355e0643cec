// Written from its callers (DcReceiver.cs Consume, the ReconsumePolicy and EmptySourcePolicy of
// DcReceiver.SourcePolicies.cs): the policy base that reads each source set's document feed page by page, the
// work queue the reconsume policy asks about the reading session, and the receiver's cancellation
// token under the name the receiver uses.
using System;
using System.Collections.Generic;
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ixdevo;
using Ellavan.Common.DcLib.Storage;
using Ellavan.Common.SitLib.Utils;
using Ellavan.O365.Spa.DcLib.Core;
using Ellavan.O365.Spa.DcLib.Ixdevo;

namespace Ellavan.O365.Spa.DcLib.Storage
{
	public partial class DcReceiver
	{
		private EmptySourcePolicy emptySourcePolicy;

		private ReconsumePolicy reconsumePolicy;

		private ICancellationToken ict => cancelToken;

		/// <summary>The sessions of the normal feed read, asked by the reconsume policy.</summary>
		private WorkQueues workQueues => new WorkQueues(emptySourcePolicy);

		private sealed class WorkQueues
		{
			private readonly EmptySourcePolicy policy;

			public WorkQueues(EmptySourcePolicy policy)
			{
				this.policy = policy;
			}

			/// <summary>The feed read state of the source, or null when it is not read yet.</summary>
			public ConsumerState FindConsumer(FeedConsumer consumer)
			{
				return policy.FindConsumer(consumer);
			}

			/// <summary>
			/// Null when the source has no feed reader; true while its reading session goes on (the
			/// feed has not been read to its end).
			/// </summary>
			public bool? CanContinue(FeedConsumer consumer)
			{
				bool? empty = policy.IsSourceEmpty(consumer);
				return empty.HasValue ? !empty.Value : (bool?)null;
			}
		}

		/// <summary>
		/// Reads the document feed of each source set that the policy lets through, one page a pass.
		/// A pass that started at the feed's beginning and reaches its end has seen every document of
		/// the source: the documents it did not see get an empty classification and the source's
		/// reconsume time is stamped.
		/// </summary>
		private abstract class ReceiverPolicyBase<THandler> where THandler : ConsumerState
		{
			protected readonly DcReceiver dcRcvr;

			protected readonly Dictionary<FeedConsumer, THandler> sourceConsumers;

			private readonly HashSet<FeedConsumer> fullPasses;

			protected ReceiverPolicyBase(DcReceiver dcRcvr)
			{
				this.dcRcvr = dcRcvr;
				sourceConsumers = new Dictionary<FeedConsumer, THandler>(dcRcvr.FeedConsumerComparer);
				fullPasses = new HashSet<FeedConsumer>(dcRcvr.FeedConsumerComparer);
			}

			protected ILog log => dcRcvr.trace;

			protected abstract string GoSetName { get; }

			protected abstract THandler CreateHandler(SourceSet set);

			protected abstract void SetToken(SourceSet set, string goRef);

			protected abstract FeedConsumer CreateFeedConsumer(SourceSet sourceSet);

			protected abstract bool ShouldConsume(KeyValuePair<FeedConsumer, THandler> item);

			protected abstract void ResetToken(FeedConsumer consumer);

			public THandler FindConsumer(FeedConsumer consumer)
			{
				sourceConsumers.TryGetValue(consumer, out THandler handler);
				return handler;
			}

			/// <summary>True while a source still has pages to read.</summary>
			public bool Execute(IEnumerable<SourceSet> sourceSets)
			{
				var current = new HashSet<SourceSet>(sourceSets, dcRcvr.SourceSetComparer);
				foreach (var fc in new List<FeedConsumer>(sourceConsumers.Keys))
				{
					if (!current.Contains(fc.SourceSet))
					{
						sourceConsumers.Remove(fc);
						fullPasses.Remove(fc);
					}
				}
				foreach (var ss in current)
				{
					if (!sourceConsumers.ContainsKey(new FeedConsumer(ss)))
						sourceConsumers.Add(CreateFeedConsumer(ss), CreateHandler(ss));
				}
				bool unresolved = false;
				foreach (var item in new List<KeyValuePair<FeedConsumer, THandler>>(sourceConsumers))
				{
					dcRcvr.ict.ThrowIfCancellationRequested();
					try
					{
						if (ShouldConsume(item))
							unresolved |= Consume(item.Key, item.Value);
					}
					catch (OperationCanceledException)
					{
						throw;
					}
					catch (Exception ex)
					{
						dcRcvr.ict.ThrowIfCancellationRequested();
						log.Error($"DcReceiver({item.Key.SourceSet.UrlStartPath}): {GoSetName} failed: {ex}");
						dcRcvr.RaiseDcReceiveErrorEvent(item.Key.SourceSet.UrlStartPath, SeverityLevel.Error, ex);
					}
				}
				return unresolved;
			}

			private bool Consume(FeedConsumer consumer, THandler state)
			{
				var handler = (SourceConsumer)(ConsumerState)state;
				var ss = consumer.SourceSet;
				string token = consumer.Data.Token;
				if (token == null)
					fullPasses.Add(consumer);
				var docs = dcRcvr.ReadDocuments(ss.UrlStartPath, handler.LastDocumentCount, ref token, dcRcvr.ict, out bool posLost);
				if (posLost)
				{
					// The feed restarted from its beginning: what was seen so far is forgotten.
					handler.ClearClassifications();
					fullPasses.Add(consumer);
				}
				handler.LastReadTime = DateTime.UtcNow;
				handler.LastDocumentCount = docs.Count;
				var updater = handler.GetClassificationsUpdater();
				if (docs.Count > 0)
				{
					var kept = new List<ClassifiedDocument<Document>>();
					foreach (var cd in dcRcvr.FillTaxName(docs))
					{
						if (!dcRcvr.documentOmit.IsOmitted(cd.Doc.Url))
							kept.Add(cd);
					}
					updater.Update(kept);
					var data = consumer.Data;
					data.Token = token;
					consumer.UpdateData(data);
					SetToken(ss, token);
					handler.SetDirtyFlag(false);
					log.Debug($"DcReceiver({ss.UrlStartPath}): {GoSetName} read {docs.Count} documents, {kept.Count} kept");
					return true;
				}
				if (fullPasses.Remove(consumer))
				{
					updater.UpdateUnclassified(updater.EnumerateUnclassified());
					var data = dcRcvr.GetConsumerData(ss);
					data.ReConsumeTimeStamp = CommonDbOperator.ToUnixTime(DateTime.UtcNow);
					dcRcvr.SaveConsumerData(ss, data);
				}
				handler.ClearClassifications();
				ResetToken(consumer);
				handler.SetDirtyFlag(true);
				log.Debug($"DcReceiver({ss.UrlStartPath}): {GoSetName} read to the end");
				return false;
			}
		}
	}
}
