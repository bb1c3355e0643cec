/*
 * Contract for writing a classification error, given as an exception, to a health log.
 */
using System;

using Ellavan.Spa.Common.Core.Health;
using static Ellavan.Spa.Common.Utils;

namespace Ellavan.O365.Spa.Core.DataClassification.HealthLog
{
    public interface IClassificationHealthLogWriter
    {
        void AppendError(Exception ex);
    }
}
