/*
 * Builds event text by joining the event's parameters with the platform newline, and shares one
 * static instance through GetInstance.
 */
namespace Ellavan.SQLA.Common.ErrorReporting
{
    using System;
    using Ellavan.SQLA.Common.ErrorReporting.Common;

    public class EventMessageFactory : IEventMessageFactory
    {
        private static readonly IEventMessageFactory eventMessageFactory = new EventMessageFactory();
        public static IEventMessageFactory GetInstance()
        {
            return eventMessageFactory;
        }

        /// <summary>
        /// Returns event text built from the event parameters.
        /// </summary>
        public string GetEventText(SqlaEventId eventId, string[] parameters)
        {
            // Null parameters give an empty string instead of an exception.
            if (parameters == null)
                return string.Empty;

            return string.Join(Environment.NewLine, parameters);
        }
    }
}
