namespace Ellavan.ADA.Common.EllavanLists
{
    /// <summary>
    /// Values the snapshot writes in place of a date that was never set (022's SitServiceAttributeProcessor
    /// keeps such values as they are).
    /// </summary>
    public static class WellKnownString
    {
        public const string Never = "Never";
    }
}
