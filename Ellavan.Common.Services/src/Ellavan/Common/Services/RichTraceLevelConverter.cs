/*
 * Maps between RichTraceLevel and System.Diagnostics.TraceLevel in both directions.
 */
using System.Diagnostics;

namespace Ellavan.Common.Services
{
    public class RichTraceLevelConverter
    {
        public static TraceLevel ToTraceLevel(RichTraceLevel richTraceLevel)
        {
            switch (richTraceLevel)
            {
                case RichTraceLevel.Off:
                    return TraceLevel.Off;
                case RichTraceLevel.Error:
                    return TraceLevel.Error;
                case RichTraceLevel.Warning:
                    return TraceLevel.Warning;
                case RichTraceLevel.Info:
                    return TraceLevel.Info;
                case RichTraceLevel.Verbose:
                    return TraceLevel.Verbose;
                case RichTraceLevel.Debug:
                    // TraceLevel has nothing below Verbose, so Debug folds into Verbose, and a
                    // round trip turns Debug into Verbose.
                    return TraceLevel.Verbose;
                default:
                    // Any other RichTraceLevel value, such as an out-of-range cast, is treated as
                    // the most detailed level.
                    return TraceLevel.Verbose;
            }
        }

        public static RichTraceLevel ToRichTraceLevel(TraceLevel level)
        {
            switch (level)
            {
                case TraceLevel.Error:
                    return RichTraceLevel.Error;
                case TraceLevel.Warning:
                    return RichTraceLevel.Warning;
                case TraceLevel.Info:
                    return RichTraceLevel.Info;
                case TraceLevel.Verbose:
                    return RichTraceLevel.Verbose;
                case TraceLevel.Off:
                    return RichTraceLevel.Off;
                default:
                    // Reached only for integer values outside the TraceLevel enum, which fall back
                    // to Info rather than to Verbose as in the other direction.
                    return RichTraceLevel.Info;
            }
        }
    }
}
