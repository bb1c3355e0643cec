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
        AdHoc,
        // The analyzer (009) picks its summary container by these names; the parser sets only Daily
        // (the scheduled summary) and Forced (a summary started on demand), so they name those two (inferred).
        SummaryMode = Daily,
        IncrementalSummaryMode = Forced,
        // The initial collection (018 hands it to 017's GP initial scope-item workflow).
        Initial = AdHoc + 1,
        // Kinds for which 003's container run waits for the single-instance lock.
        DataAnalysis,
        IncrementalDataCollection
    }
}
