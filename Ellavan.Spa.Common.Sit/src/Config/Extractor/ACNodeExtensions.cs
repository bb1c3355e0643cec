/*
 * Reads an integer IACNode attribute as a TimeSpan through a caller-supplied converter, using a
 * default when the value is negative.
 */
namespace Ellavan.Spa.Common.Sit.Config.Extractor
{
    using System;

    using Ellavan.AuditCore;

    internal static class ACNodeExtensions
    {
        public static TimeSpan GetAttributeTimeSpan(this IACNode self, string name, TimeSpan defaultValue, Func<int, TimeSpan> toTimeSpanConverter)
        {
            Throw.IfNull(self, nameof(self));
            Throw.IfNull(toTimeSpanConverter, nameof(toTimeSpanConverter));

            int seconds = self.GetAttributeInt32(name, -1);

            // Zero counts as set, so a value of 0 gives toTimeSpanConverter(0), while -1 gives
            // defaultValue.
            return seconds >= 0 ?
                toTimeSpanConverter(seconds) :
                defaultValue;
        }
    }
}
