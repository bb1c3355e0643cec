/*
 * Two receiver policies decide which source sets get a SourceConsumer handler and a FeedConsumer
 * whose consumer data carries the ImplId of ndcs as its type id. ReconsumePolicy clears the stored
 * token, so a feed is read again from its start, and it does so only for an idle source whose
 * reconsume interval has passed. EmptySourcePolicy keeps and saves the token, and it holds back a
 * source whose last read found no documents until the empty-source interval passes.
 */
using Ellavan.Common.DcLib.Ixdevo;
using Ellavan.Common.DcLib.Storage;
using Ellavan.O365.Spa.DcLib.Core;
using Ellavan.O365.Spa.DcLib.Ixdevo;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.DcLib.Storage
{
  public partial class DcReceiver :
    DcReceiverBase<Document, ContainerStat, ISpDocumentQuery, ErrorTarget>, ISpDcReceiver
  {
    #region Helper classes

    private sealed class ReconsumePolicy : ReceiverPolicyBase<SourceConsumer>
    {
      public ReconsumePolicy(DcReceiver dcRcvr) : base(dcRcvr) { }

      protected override string GoSetName { get { return "ReceiverYield"; } }

      protected override SourceConsumer CreateHandler(SourceSet set)
      {
        return new SourceConsumer(dcRcvr, set);
      }

      /// <summary>
      /// Does nothing here, so no token is persisted for a reconsume pass.
      /// </summary>
      protected override void SetToken(SourceSet set, string goRef) { }

      protected override FeedConsumer CreateFeedConsumer(SourceSet sourceSet)
      {
        var consumer = new FeedConsumer(sourceSet);
        var data = dcRcvr.GetConsumerData(sourceSet);

        data.ConsumerTypeId = ((IPersist)dcRcvr.ndcs).ImplId;
        // The token is cleared only on the in-memory data passed to UpdateData, so this consumer
        // reads the feed from its start.
        data.Token = null;
        consumer.UpdateData(data);

        return consumer;
      }

      protected override bool ShouldConsume(KeyValuePair<FeedConsumer, SourceConsumer> item)
      {
        var urlStartPath = item.Key.SourceSet.UrlStartPath;

        var state = dcRcvr.workQueues.FindConsumer(item.Key);
        // A consumer that the work queues do not track is never retried.
        if (state == null)
        {
          log.Debug($"DcReceiver state({urlStartPath}): GetSources - Did not retry {GoSetName}");
          return false;
        }

        // A source counts as busy when its last read returned documents or when it has never been
        // read (LastReadTime still DateTime.MinValue).
        if (state.LastDocumentCount > 0 || state.LastReadTime == DateTime.MinValue)
        {
          log.Debug($"DcReceiver state({urlStartPath}): GetSources - Did not retry {GoSetName}, source busy");
          return false;
        }

        // Only a false result goes on: null means the state is unknown and true is logged as a
        // different session, and both skip the retry.
        var canContinue = dcRcvr.workQueues.CanContinue(item.Key);
        if (!canContinue.HasValue)
        {
          log.Debug($"DcReceiver state({urlStartPath}): GetSources - Did not retry {GoSetName}");
          return false;
        }
        else if (canContinue.Value)
        {
          log.Debug($"DcReceiver state({urlStartPath}): GetSources - Did not retry {GoSetName}, different session");
          return false;
        }

        // ReConsumeTimeStamp is stored as Unix time, so it is converted before the interval check
        // against ReConsumeInterval.
        if (!CheckIntervalPass(CommonDbOperator.FromUnixTime(
          dcRcvr.GetConsumerData(item.Key.SourceSet).ReConsumeTimeStamp),
          dcRcvr.settings.ReConsumeInterval))
        {
          log.Debug($"DcReceiver state({urlStartPath}): GetSources - Did not retry {GoSetName}, intervals");
          return false; // reconsume interval not passed 
        }

        return true;
      }

      protected override void ResetToken(FeedConsumer consumer)
      {
        var data = consumer.Data;
        data.Token = null;
        consumer.UpdateData(data);
      }
    }

    private sealed class EmptySourcePolicy : ReceiverPolicyBase<SourceConsumer>
    {
      public EmptySourcePolicy(DcReceiver dcRcvr) : base(dcRcvr) { }

      protected override string GoSetName { get { return "ReceiverCompleted"; } }

      /// <summary>
      /// Returns null when this policy holds no handler for the consumer, otherwise the handler's
      /// dirty flag.
      /// </summary>
      public bool? IsSourceEmpty(FeedConsumer consumer)
      {
        SourceConsumer source;
        if (!sourceConsumers.TryGetValue(consumer, out source))
          return null;

        return source.GetDirtyFlag();
      }

      protected override SourceConsumer CreateHandler(SourceSet set)
      {
        return new SourceConsumer(dcRcvr, set);
      }

      protected override void SetToken(SourceSet set, string goRef)
      {
        // Unlike ReconsumePolicy, the token is written back through SaveConsumerData, so it
        // persists.
        var data = dcRcvr.GetConsumerData(set);
        data.ConsumerTypeId = ((IPersist)dcRcvr.ndcs).ImplId;
        data.Token = goRef;
        dcRcvr.SaveConsumerData(set, data);
      }

      protected override FeedConsumer CreateFeedConsumer(SourceSet sourceSet)
      {
        var consumer = new FeedConsumer(sourceSet);
        var data = dcRcvr.GetConsumerData(sourceSet);

        data.ConsumerTypeId = ((IPersist)dcRcvr.ndcs).ImplId;
        // The stored token is kept, so reading goes on from where it last stopped.
        consumer.UpdateData(data);

        return consumer;
      }

      protected override bool ShouldConsume(KeyValuePair<FeedConsumer, SourceConsumer> item)
      {
        var urlStartPath = item.Key.SourceSet.UrlStartPath;

        // Only sources whose last read returned zero documents are held back; any source that
        // returned documents is consumed again at once.
        if (item.Value.LastDocumentCount == 0)
        {
          if (!CheckIntervalPass(item.Value.LastReadTime, dcRcvr.Settings.EmptySourceReadInterval))
          {
            log.Debug(string.Format("DcReceiver({0}): GetSources - Did not retry {2}",
              urlStartPath, item.Value.LastReadTime, GoSetName));
            return false;
          }
        }

        return true;
      }

      /// <summary>
      /// Does nothing, so a token saved by SetToken stays in place.
      /// </summary>
      protected override void ResetToken(FeedConsumer consumer) { }
    }

    #endregion
  }
}
