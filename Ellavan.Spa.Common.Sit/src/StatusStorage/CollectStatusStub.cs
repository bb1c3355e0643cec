/*
 * Stands in for collect status reporting: it records only whether a collection has finished, and
 * it writes errors, failures and warnings to the class logger at debug level instead of keeping
 * them.
 */
using Common.Logging;
using Ellavan.Spa.Common.Core;

namespace Ellavan.Spa.Common.Sit.StatusStorage;

public class CollectStatusStub : ICollectStatus
{
    /// <summary>
    /// Starts as false, so IsCollectFinished reports false until NotifyCollectFinished runs;
    /// NotifyCollectionStarted resets it for the next run.
    /// </summary>
    private bool isCollectFinished;
    private static readonly ILog consoleLogger = LogManager.GetCurrentClassLogger();

    public void NotifyCollectionStarted()
    {
        this.isCollectFinished = false;
    }

    public void NotifyCollectFinished()
    {
        this.isCollectFinished = true;
    }

    public void AddCollectError(string error)
    {
        consoleLogger.DebugFormat("CollectError: " + error + " written in DebugLog");
    }

    public void AddCollectFailed(string error)
    {
        consoleLogger.DebugFormat("CollectionFailed: " + error + " written in DebugLog");
    }

    public void AddCollectWarning(string warning)
    {
        consoleLogger.DebugFormat("CollectWarning: " + warning + " written in DebugLog");
    }

    public bool IsCollectFinished()
    {
        return this.isCollectFinished;
    }
}
