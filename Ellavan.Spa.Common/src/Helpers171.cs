// Members that 171 (the on-premises SharePoint instance service) calls on these shared helpers.
using System;

namespace Ellavan.Spa.Common
{
    public static partial class TimeUtils
    {
        /// <summary>The time from now until the next moment the clock shows the given time of day (local time).</summary>
        public static TimeSpan GetRemainingTime(TimeSpan timeOfDay)
        {
            var now = DateTime.Now;
            var next = now.Date + timeOfDay;
            if (next < now)
                next = next.AddDays(1);
            return next - now;
        }

        /// <summary>The later of the two times.</summary>
        public static DateTime Max(DateTime first, DateTime second)
        {
            return first >= second ? first : second;
        }
    }

    public static partial class Utils
    {
        /// <summary>
        /// Hands the resource to the operation (which takes it over); when the operation throws,
        /// the resource is disposed so that it does not leak, and the exception goes on.
        /// </summary>
        public static void ExecuteExceptionSafeOperation<T>(T resource, Action<T> operation)
        {
            try
            {
                operation(resource);
            }
            catch
            {
                (resource as IDisposable)?.Dispose();
                throw;
            }
        }
    }
}

namespace Ellavan.Spa.Common
{
    public static partial class ExceptionHelper
    {
        /// <summary>The text of an error as a status shows it: the message of the exception.</summary>
        public static string GetMessage(Exception exception)
        {
            if (exception == null)
                throw new ArgumentNullException(nameof(exception));
            return exception.Message;
        }
    }
}
