namespace Ellavan.Common.Logger.ObjectModel.HeaderFormatting
{
    /// <summary>
    /// Written for the build: when a log file gets a header (Conditions), what the header says
    /// (HeaderMessageProvider), and the source whose file gets the header written on open/create.
    /// </summary>
    public class HeaderOptions
    {
        public HeaderOptions(HeaderConditions conditions, IHeaderMessageProvider headerMessageProvider)
        {
            Conditions = conditions;
            HeaderMessageProvider = headerMessageProvider;
        }

        public HeaderConditions Conditions { get; }

        public IHeaderMessageProvider HeaderMessageProvider { get; }

        public TraceSourceId Source { get; } = TraceSourceId.Default;
    }
}
