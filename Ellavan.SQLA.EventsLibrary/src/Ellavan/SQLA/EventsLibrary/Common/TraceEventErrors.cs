/*
 * Maps error and warning identifiers to message templates and detail texts taken from Resources,
 * and writes formatted events through an EventWriter. The static constructor fills both
 * dictionaries once, before the class is first used, and they are only read after that. Each Write
 * method looks up its template, fills it with the caller's args through string.Format, then passes
 * the text, the exception and the detail to the matching EventWriter method. The Target variants
 * also pass the server the event concerns. An identifier missing from the tables falls back to an
 * unknown-id template with a null detail instead of throwing.
 */
using System.Collections.Generic;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ScopeProvider;

namespace Ellavan.SQLA.EventsLibrary.Common
{
    public static class TraceEventErrors
    {
        /// <summary>
        /// Pairs a format string, whose placeholders are filled from the caller's args, with a
        /// detail string that is passed to the writer unchanged.
        /// </summary>
        private sealed class EventMessage
        {
            string _Format;

            public string GetFormat()
            {
                return _Format;
            }
            
            public void SetFormat(string value)
            {
                _Format = value;
            }

            string _Detail;

            public string GetDetail()
            {
                return _Detail;
            }
            
            public void SetDetail(string value)
            {
                _Detail = value;
            }
        }
        
        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so adding the same id twice in the static
        /// constructor would make the type initializer fail and every later use of the class throw
        /// TypeInitializationException.
        /// </summary>
        static readonly Dictionary<ErrorId, EventMessage> _ErrorDictionary;
        static readonly Dictionary<WarningId, EventMessage> _WarningDictionary;

        static TraceEventErrors()
        {
            EventMessage message;

            _ErrorDictionary = new Dictionary<ErrorId, EventMessage>();

            // A fresh instance is created for each entry; reusing one instance would leave every
            // key sharing the last format and detail that were set.
            message = new EventMessage();
            message.SetFormat(Resources.FailedToStartTraceOnInstance);
            message.SetDetail(Resources.KB1058);
            _ErrorDictionary.Add(ErrorId.CannotStartTrace, message);

            message = new EventMessage();
            message.SetFormat(Resources.TraceDailyRollNotSupported);
            // Entries with no extra detail store string.Empty, while the unknown-id fallback
            // stores null.
            message.SetDetail(string.Empty);
            _ErrorDictionary.Add(ErrorId.DailyTraceNotSupported, message);

            message = new EventMessage();
            message.SetFormat(Resources.ViewTraceError);
            message.SetDetail(string.Empty);
            _ErrorDictionary.Add(ErrorId.ViewTraceError, message);

            message = new EventMessage();
            message.SetFormat(Resources.TraceDailyRollNotSupported);
            message.SetDetail(Resources.KB1058);
            _ErrorDictionary.Add(ErrorId.StoreTraceError, message);

            message = new EventMessage();
            message.SetFormat(Resources.FailToViewTraceDbNameIsNull);
            message.SetDetail(Resources.KB1058);
            _ErrorDictionary.Add(ErrorId.DbNameIsNull, message);

            message = new EventMessage();
            message.SetFormat(Resources.FailToViewTraceDbSchemaIsNull);
            message.SetDetail(Resources.KB1058);
            _ErrorDictionary.Add(ErrorId.DbSchemaIsNull, message);

            message = new EventMessage();
            message.SetFormat(Resources.FailToViewTraceDbNameIsNull);
            message.SetDetail(Resources.KB1058);
            _ErrorDictionary.Add(ErrorId.DbTableIsNull, message);

            _WarningDictionary = new Dictionary<WarningId, EventMessage>();

            message = new EventMessage();
            message.SetFormat(Resources.FailedToReadTraceData);
            message.SetDetail(Resources.KB1058);
            _WarningDictionary.Add(WarningId.ReadDataWarning, message);

            message = new EventMessage();
            message.SetFormat(Resources.TraceIsUnsafe);
            message.SetDetail(Resources.KB1106);
            _WarningDictionary.Add(WarningId.TraceUnsate, message);
        }

        public static void WriteWarningEvent(WarningId warningId, System.Exception ex, EventWriter eventWriter, params object[] args)
        {
            EventMessage errorEventString = GetWarning(warningId);

            // string.Format throws FormatException when the template refers to more placeholders
            // than args holds, and ignores extra args; for example, the template "{0} failed" with
            // args ("SRV1") gives "SRV1 failed".
            var eventMessage = string.Format(errorEventString.GetFormat(), args);

			eventWriter.WriteWarningEvent(eventMessage, ex, errorEventString.GetDetail());
        }

        /// <summary>
        /// Same lookup and formatting as WriteWarningEvent, but the text goes to the writer's
        /// target-aware method along with the server the warning concerns.
        /// </summary>
        public static void WriteTargetWarningEvent(WarningId warningId, IServer target, System.Exception ex, EventWriter eventWriter, params object[] args)
        {
            EventMessage errorEventString = GetWarning(warningId);

            var eventMessage = string.Format(errorEventString.GetFormat(), args);

        	eventWriter.WriteTargetWarningEvent(target, eventMessage, ex, errorEventString.GetDetail());
        }

        /// <summary>
        /// Error counterpart of WriteWarningEvent, which reads the error table instead of the
        /// warning table.
        /// </summary>
        public static void WriteErrorEvent(ErrorId errorId, System.Exception ex, EventWriter eventWriter, params object[] args)
        {
            EventMessage errorEventString = GetError(errorId);

            var eventMessage = string.Format(errorEventString.GetFormat(), args);

			eventWriter.WriteErrorEvent(eventMessage, ex, errorEventString.GetDetail());
        }

        public static void WriteTargetErrorEvent(ErrorId errorId, IServer target, System.Exception ex, EventWriter eventWriter, params object[] args)
        {
            EventMessage errorEventString = GetError(errorId);

            var eventMessage = string.Format(errorEventString.GetFormat(), args);

        	eventWriter.WriteTargetErrorEvent(target, eventMessage, ex, errorEventString.GetDetail());
        }

        private static EventMessage GetWarning(WarningId warningId)
        {
            if (_WarningDictionary.ContainsKey(warningId))
            {
                return _WarningDictionary[warningId];
            }

            // The fallback is built anew on each miss and is not added to the dictionary, so the
            // tables stay as the static constructor left them; the caller's args are still
            // formatted into the unknown-id template.
            EventMessage unknown = new EventMessage();
            unknown.SetFormat(Resources.UnknownErrorId);
            unknown.SetDetail(null);
            return unknown;
        }

        private static EventMessage GetError(ErrorId errorId)
        {
            if (_ErrorDictionary.ContainsKey(errorId))
            {
                return _ErrorDictionary[errorId];
            }

            EventMessage unknown = new EventMessage();
            unknown.SetFormat(Resources.UnknownErrorId);
            unknown.SetDetail(null);
            return unknown;
        }
    }
}
