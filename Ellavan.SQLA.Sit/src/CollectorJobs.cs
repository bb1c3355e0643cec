using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;
using System;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.LogUtils;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;
using Ellavan.SQLA.Sit.Snapshot.Writer;

/// <summary>
/// A collect job that reads rows through a query (CreateCommand) and hands the objects to a
/// snapshot consumer (CreateConsumer).
/// </summary>
internal interface IDbLoadable
{
    SitObjectType ObjectKind { get; }
}

/// <summary>A server-level collect job, run once per server by SnapshotCollector.</summary>
internal interface ServerCollector
{
    SitObjectType TypeOfObject { get; }
    event EventHandler<SitEventArgs> ObjectResolved;
    bool CanResolveObjectDetails();
    void Execute(ISqlContext context, PathFilter filter, CancellationToken cancellation, CollectLogger logger, Server server, IServerWriter writer);
    void Complete();
}

/// <summary>A database-level collect job, run once per database by SnapshotCollector.</summary>
internal interface DatabaseCollector
{
    SitObjectType TypeOfObject { get; }
    event EventHandler<SitEventArgs> ObjectResolved;
    bool CanResolveObjectDetails();
    void Execute(ISqlContext context, PathFilter filter, CancellationToken cancellation, CollectLogger logger, Server server, Database database, IDatabaseWriter writer);
    void Complete();
}

/// <summary>Carries the object a collect job has just stored (SnapshotCollectorBase.OnObjectCollected).</summary>
internal sealed class SitEventArgs : EventArgs
{
    public SitObject SitObject { get; private set; }

    public void SetObject(SitObject sitObject)
    {
        SitObject = sitObject;
    }
}

/// <summary>
/// Runs a collect job through SnapshotCollectorBase: events are raised only when the caller asked
/// for object details (ResolveObjectDetails).
/// </summary>
internal abstract class CollectJobBase<T> : SnapshotCollectorBase<T> where T : SitObject
{
    protected Server Server;

    public bool ResolveObjectDetails
    {
        get { return IsRunning; }
        set { IsRunning = value; }
    }

    public SitObjectType TypeOfObject
    {
        get { return ObjectKind; }
    }

    public event EventHandler<SitEventArgs> ObjectResolved
    {
        add { ObjectCollected += value; }
        remove { ObjectCollected -= value; }
    }

    public bool CanResolveObjectDetails()
    {
        return ResolveObjectDetails;
    }

    protected override string DisplayName()
    {
        return ObjectKind.ToString();
    }

    /// <summary>The work was done by Execute; nothing is left open.</summary>
    public void Complete()
    {
    }

    protected void Run(ISqlContext context, PathFilter filter, CancellationToken cancellation, CollectLogger logger, Server server)
    {
        Server = server;
        Initialize(context, filter, server.Version, cancellation, logger);
        Execute();
    }
}

/// <summary>Base of the server-level jobs; Database is the SQL context they query.</summary>
internal abstract class CollectorBase<T> : CollectJobBase<T>, ServerCollector where T : SitObject
{
    protected IServerWriter Writer;

    public void Execute(ISqlContext context, PathFilter filter, CancellationToken cancellation, CollectLogger logger, Server server, IServerWriter writer)
    {
        Writer = writer;
        Run(context, filter, cancellation, logger, server);
    }
}

/// <summary>Base of the database-level jobs; DbObject is the database they read.</summary>
internal abstract class ObjectLoaderBase<T> : CollectJobBase<T>, DatabaseCollector where T : SitObject
{
    protected IDatabaseWriter Writer;
    protected Ellavan.SQLA.Sit.ObjectModel.Database DbObject;

    protected ObjectLoaderBase()
    {
    }

    /// <summary>For a job bound to one database writer up front (TableSnapshotLoader).</summary>
    protected ObjectLoaderBase(IDatabaseWriter writer)
    {
        Writer = writer;
    }

    public void Execute(ISqlContext context, PathFilter filter, CancellationToken cancellation, CollectLogger logger, Server server, Ellavan.SQLA.Sit.ObjectModel.Database database, IDatabaseWriter writer)
    {
        Writer = writer;
        DbObject = database;
        Run(context, filter, cancellation, logger, server);
    }
}

/// <summary>
/// Decides which securables a collect job leaves out of the snapshot (OmitPathList): by path, and
/// by the id of a securable already left out.
/// </summary>
internal interface PathFilter
{
    bool IsExcluded(SitSecurableObject securable);

    bool IsIn(SecurableObjectId securableId);
}
