namespace Ellavan.Powershell.PowershellHelpers.PowershellGuidPaginator
{
    /// <summary>
    /// Trace and error texts of the GUID paginator (the string resource is not in the tree).
    /// </summary>
    internal static class Strings
    {
        internal const string PolicyFixedParams = "Paginator policy: max result size ";
        internal const string PolicySplitParams = ", initial split count ";
        internal const string PolicySubsequentParams = ", subsequent split count ";
        internal const string InfoLoop = "Querying GUID range {0}..{1}: {2} result(s).";
        internal const string InfoLoopSuccess = "The GUID range was read in full.";
        internal const string InfoLoopCount = "Iterations: {0}, succeeded: {1}, split again: {2}.";
        internal const string ClassSplitBoundsGreaterOne = "The split count must be greater than one.";
        internal const string ClassSplitBoundsGreazterOneParam = "count";
    }
}
