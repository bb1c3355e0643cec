/*
 * Converts a TraceLevel to a RichTraceLevel through a fixed lookup table and stores it as the
 * static default on LogWriterBase, which DefaultTraceLevel reads back. Unmapped levels fall back
 * to Info.
 */
namespace Ellavan.DataClassification.Diagnostic
{
    using System.Collections.Generic;

    using Ellavan.CommonAPI.Diagnostics;
    using Ellavan.CommonAPI.Interfaces;

    public static class TraceManager
    {
        private static readonly Dictionary<TraceLevel, RichTraceLevel> TraceLevelMap = new Dictionary<TraceLevel, RichTraceLevel>
        {
            { TraceLevel.Off, RichTraceLevel.Off },
            { TraceLevel.Error, RichTraceLevel.Error },
            { TraceLevel.Warning, RichTraceLevel.Warning },
            { TraceLevel.Info, RichTraceLevel.Info },
            { TraceLevel.Verbose, RichTraceLevel.Verbose },
            { TraceLevel.Debug, RichTraceLevel.Debug }
        };

        /// <summary>
        /// A null traceDiagnostic throws NullReferenceException before the default changes.
        /// </summary>
        public static void UpdateDefaultTraceLevel(TraceDiagnostic traceDiagnostic)
        {
            LogWriterBase.DefaultRichTraceLevel = ConvertTraceLevel(traceDiagnostic.TraceLevel);
        }

        public static RichTraceLevel DefaultTraceLevel => LogWriterBase.DefaultRichTraceLevel;

        public static RichTraceLevel ConvertTraceLevel(TraceLevel traceLevel)
        {
            // A level outside the six mapped values, such as an arbitrary integer cast to
            // TraceLevel, yields Info instead of a KeyNotFoundException.
            if (!TraceLevelMap.ContainsKey(traceLevel))
            {
                return RichTraceLevel.Info;
            }

            return TraceLevelMap[traceLevel];
        }
    }
}
