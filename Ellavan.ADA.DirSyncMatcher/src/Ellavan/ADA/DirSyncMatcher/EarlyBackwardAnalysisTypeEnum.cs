namespace Ellavan.ADA.DirSyncMatcher
{
    /// <summary>
    /// Values are fixed numbers and may be stored, so do not renumber them.
    /// </summary>
    public enum EarlyBackwardAnalysisTypeEnum : int
    {
        None = 0,
        // The names the providers give the switched-off analysis.
        Off = None,
        Disable = None,
        ByEventTime = 1,
        Simplified = 2,
    }
}
