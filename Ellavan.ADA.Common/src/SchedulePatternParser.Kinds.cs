// The enums of SchedulePatternParser and its PatternBuilder, written from their uses there: how a
// pattern that matches nothing is answered (nothing, an assumed value, or an assumed empty value),
// and the kind of schedule a built pattern describes.
internal sealed partial class SchedulePatternParser
{
    internal enum ResultMode
    {
        Nulo,
        Assume,
        AssumeVazio
    }

    private sealed partial class PatternBuilder
    {
        internal enum ScheduleKind
        {
            DiaDaSemana
        }
    }
}
