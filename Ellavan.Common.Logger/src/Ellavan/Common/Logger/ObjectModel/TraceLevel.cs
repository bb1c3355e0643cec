namespace Ellavan.Common.Logger.ObjectModel
{
    /// <summary>
    /// Written for the build (no copy stood in the tree; Ellavan.DataClassification.TraceLevel in
    /// another assembly has the same members). Levels run from Off at 0 up to Debug at 5: a
    /// message passes when its level is not above the threshold of its source.
    /// </summary>
    public enum TraceLevel
    {
        Off,
        Error,
        Warning,
        Info,
        Verbose,
        Debug
    }
}
