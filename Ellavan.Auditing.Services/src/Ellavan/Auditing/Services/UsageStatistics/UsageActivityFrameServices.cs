namespace Ellavan.Auditing.Services.UsageStatistics
{
    /// <summary>
    /// Missing from the tree; written from its caller (102's AzureUsageService).
    /// </summary>
    public static class UsageActivityFrameServices
    {
        /// <summary>
        /// A new frame with the same name and entries; nested frames are shared, not copied.
        /// </summary>
        public static UsageActivityFrame ShallowCopy(UsageActivityFrame frame)
        {
            if (frame == null)
                return null;

            var copy = new UsageActivityFrame(frame.Name);
            foreach (var pair in frame.Values)
                copy.Add(pair.Key, pair.Value);
            return copy;
        }
    }
}
