namespace Ellavan.ADA.DirSyncMatcher
{
    /// <summary>
    /// Values are fixed numbers and may be stored, so do not renumber them.
    /// </summary>
    public enum EarlyBackwardAnalysisTypeEnum : int
    {
        None = 0,
        ByEventTime = 1,
        Simplified = 2,
    }
}
