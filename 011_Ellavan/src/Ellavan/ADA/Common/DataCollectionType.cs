namespace Ellavan.ADA.Common
{
    public enum DataCollectionType
    {
        RealTime,
        Daily,
        Forced,
        // A scope item run (026 initializes SuperSettings with it).
        Scope,
        // Kinds the AD collectors of 006 branch on.
        FullCollection,
        DataCollection,
        Static,
        LongTerm,
        Auto,
        All,
        // The Exchange collector (015) collects the AD snapshot without the snapshot manager in this kind.
        Managed,
        // Kinds the group policy collector (017) branches on.
        NoDataCollect,
        Full,
        Group,
        Standalone,
        Snapshot,
        OneTime,
        ScheduledAndRealTime,
        FullSnapshotCollect,
        FullDataCollect,
        FullAnalysis,
        CollectionComponent,
        AdHoc
    }
}
