namespace Ellavan.Common.Services.Time
{
    public static partial class DateTimeFunctions
    {
        /// <summary>
        /// UTC in the form 2015-05-12T14:01:21Z.
        /// </summary>
        public const string Iso8601DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";
    }
}
