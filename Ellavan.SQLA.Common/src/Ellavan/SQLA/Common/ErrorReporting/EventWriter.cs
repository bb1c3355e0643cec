/*
 * Builds health events for a task and passes each one to an IHealthProvider. Instances come from
 * the GetEventWriter factories. The managed-object name and scope provider are set through
 * Configure, either by the five-argument factory or by a later call. Each Write method fills an
 * Event with an event id, a severity and the managed-object name; most also set a target and the
 * task id, and then call AddEvent once. The Target overloads look up a display name through the
 * scope provider, while the Item overloads pass the given name through unchanged. Message text
 * comes from one of two GetParamString variants, chosen by whether an instruction is supplied.
 */
using System;
using Ellavan.SQLA.Common.ErrorReporting.Common;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Common.StateProvider;

namespace Ellavan.SQLA.Common.ErrorReporting
{
    public class EventWriter
    {
        /// <summary>
        /// Target value placed on the general (non-target) warning and error events, in place of a
        /// specific target name.
        /// </summary>
        public const string AllTargetGuid = "a3a7b447-337a-4254-917c-06cb684897a2";

        private readonly IHealthProvider _healthProvider;
        /// <summary>
        /// Fallback identity for events when no managed-object name is configured; it is not
        /// validated, so it may be null.
        /// </summary>
        private readonly string _moId;
        /// <summary>
        /// Set only by Configure. The Target overloads that take a string or an IServer dereference
        /// it, so Configure must be called with a non-null provider before them.
        /// </summary>
        private IScopeProvider _scopeProvider;
        private string _moName;
        private readonly string _taskId;

        /// <summary>
        /// Private, so instances are built through GetEventWriter. An empty taskId is rejected with
        /// ArgumentNullException, the same as null.
        /// </summary>
        private EventWriter(IHealthProvider healthProvider, string moId, string taskId)
        {
            if (healthProvider == null)
                throw new ArgumentNullException(nameof(healthProvider));
            if (String.IsNullOrEmpty(taskId))
                throw new ArgumentNullException(nameof(taskId));
                
            _healthProvider = healthProvider;
            _moId = moId;
            _taskId = taskId;
        }

        /// <summary>
        /// Creates the writer and applies Configure right away, so target-name lookups work
        /// immediately.
        /// </summary>
        public static EventWriter GetEventWriter(
            IHealthProvider healthProvider, 
            string moId,
            string moName,
            IScopeProvider scopeProvider,
            string taskId)
        {
            EventWriter eventWriter = GetEventWriter(healthProvider, moId, taskId);
            eventWriter.Configure(moName, scopeProvider);
            return eventWriter;
        }

        /// <summary>
        /// Creates an unconfigured writer; events use moId as the managed-object name until
        /// Configure supplies a non-empty name.
        /// </summary>
        public static EventWriter GetEventWriter(
            IHealthProvider healthProvider,
            string moId,
            string taskId)
        {
            EventWriter eventWriter = new EventWriter(healthProvider, moId, taskId);

            return eventWriter;
        }

        /// <summary>
        /// Can be called again to replace the name and scope provider; later events pick up the new
        /// values because both are read when each event is written.
        /// </summary>
        public void Configure(string moName, IScopeProvider scopeProvider)
        {
            _moName = moName;
            _scopeProvider = scopeProvider;
        }

        /// <summary>
        /// The start event carries no parameters and sets neither Target nor TaskId.
        /// </summary>
        public void WriteStartTaskEvent()
        {
            Event ev = new Event()
            {
                LorveraEventId = LorveraEventId.StartTaskEventId,
                SqlaEventId = SqlaEventId.None,
                Type = EventType.Information,
                ManagedObject = GetMoName(),
                Parameters = new string[]{ }
            };

            _healthProvider.AddEvent(ev);
        }

        public void WriteTaskCompletedEvent(State state)
        {
            Event ev;
            // Flags are tested error first, so a state with both flags set produces the errors
            // event; for example, State.Error | State.Warning maps to TaskCompletedWithErrorsId. A
            // state with neither flag counts as success.
            if ((state & State.Error) == State.Error)
            {
                ev = new Event()
                {
                    LorveraEventId = LorveraEventId.TaskCompletedWithErrorsId,
                    SqlaEventId = SqlaEventId.None,
                    Type = EventType.Error,
                    ManagedObject = GetMoName(),
                    Parameters = new string[] { }
                };
            }
            else if ((state & State.Warning) == State.Warning)
            {
                ev = new Event()
                {
                    LorveraEventId = LorveraEventId.TaskCompletedWithWarningsEventId,
                    SqlaEventId = SqlaEventId.None,
                    Type = EventType.Warning,
                    ManagedObject = GetMoName(),
                    Parameters = new string[] { }
                };
            }
            else
            {
                ev = new Event()
                {
                    LorveraEventId = LorveraEventId.TaskCompletedSuccessfullyEventId,
                    SqlaEventId = SqlaEventId.None,
                    Type = EventType.Information,
                    ManagedObject = GetMoName(),
                    Parameters = new string[] { }
                };
            }

            _healthProvider.AddEvent(ev);
        }

        /// <summary>
        /// General warning not tied to a target: Target is AllTargetGuid and the text is built by
        /// the two-argument GetParamString.
        /// </summary>
        public void WriteWarningEvent(string message, Exception ex)
        {
            Event ev = new Event()
            {
                LorveraEventId = LorveraEventId.CommonWarningEventId,
                SqlaEventId = SqlaEventId.None,
                Type = EventType.Warning,
                ManagedObject = GetMoName(),
                Target = AllTargetGuid,
                TaskId = _taskId,
                Parameters = new string[] { this.GetParamString(message, ex) }
            };

            _healthProvider.AddEvent(ev);
        }

        public void WriteErrorEvent(string message, Exception ex)
        {
            Event ev = new Event()
            {
                LorveraEventId = LorveraEventId.CommonErrorEventId,
                SqlaEventId = SqlaEventId.None,
                Type = EventType.Error,
                ManagedObject = GetMoName(),
                Target = AllTargetGuid,
                TaskId = _taskId,
                Parameters = new string[] { this.GetParamString(message, ex) }
            };

            _healthProvider.AddEvent(ev);
        }

        /// <summary>
        /// The Item overloads skip the scope lookup and use the item string directly as the target
        /// name, so they work without Configure.
        /// </summary>
        public void WriteItemWarningEvent(string item, string message, Exception ex)
        {
            this.WriteTargetWarningEventInternal(item, message, ex);
        }

        /// <summary>
        /// Resolves the name through the scope provider and falls back to the raw string when the
        /// provider has no item for it.
        /// </summary>
        public void WriteTargetWarningEvent(string target, string message, Exception ex)
        {
            string name = GetTargetName(target);
            this.WriteTargetWarningEventInternal(name, message, ex);
        }

        public void WriteTargetWarningEvent(IServer target, string message, Exception ex)
        {
            string name = GetTargetName(target);
            this.WriteTargetWarningEventInternal(name, message, ex);
        }

        /// <summary>
        /// Shared body of the target-warning overloads that take no instruction; it uses
        /// TargetWarningEventId.
        /// </summary>
        private void WriteTargetWarningEventInternal(string targetName, string message, Exception ex)
        {
            Event ev = new Event()
            {
                LorveraEventId = LorveraEventId.TargetWarningEventId,
                SqlaEventId = SqlaEventId.None,
                Type = EventType.Warning,
                ManagedObject = GetMoName(),
                Target = targetName,
                TaskId = _taskId,
                Parameters = new string[] { this.GetParamString(message, ex) }
            };

            _healthProvider.AddEvent(ev);
        }

        public void WriteItemErrorEvent(string item, string message, Exception ex)
        {
            this.WriteTargetErrorEventInternal(item, message, ex);
        }

        public void WriteTargetErrorEvent(string target, string message, Exception ex)
        {
            string name = GetTargetName(target);
            this.WriteTargetErrorEventInternal(name, message, ex);
        }

        public void WriteTargetErrorEvent(IServer target, string message, Exception ex)
        {
            string name = GetTargetName(target);
            this.WriteTargetErrorEventInternal(name, message, ex);
        }

        /// <summary>An error with no exception (152 TraceCollector's failed trace setup).</summary>
        public void WriteTargetErrorEvent(IServer target, string message)
        {
            WriteTargetErrorEvent(target, message, null);
        }

        /// <summary>
        /// Shared body for target errors without an instruction; it uses TargetErrorEventId and,
        /// unlike the general error, carries a concrete target name.
        /// </summary>
        private void WriteTargetErrorEventInternal(string targetName, string message, Exception ex)
        {
            Event ev = new Event()
            {
                LorveraEventId = LorveraEventId.TargetErrorEventId,
                SqlaEventId = SqlaEventId.None,
                Type = EventType.Error,
                ManagedObject = GetMoName(),
                Target = targetName,
                TaskId = _taskId,
                Parameters = new string[] { this.GetParamString(message, ex) }
            };

            _healthProvider.AddEvent(ev);
        }

        /// <summary>
        /// Instruction variant: the text breaks the line after "Exception message:" and appends the
        /// instruction as a separate paragraph.
        /// </summary>
        public void WriteWarningEvent(string message, Exception ex, string instruction)
        {
            Event ev = new Event()
            {
                LorveraEventId = LorveraEventId.CommonWarningEventId,
                SqlaEventId = SqlaEventId.None,
                Type = EventType.Warning,
                ManagedObject = GetMoName(),
                Target = AllTargetGuid,
                TaskId = _taskId,
                Parameters = new string[] { GetParamString(message, ex, instruction) }
            };

            _healthProvider.AddEvent(ev);
        }

        public void WriteTargetWarningEvent(string target, string message, Exception ex, string instruction)
        {
            string name = GetTargetName(target);
            this.WriteTargetWarningEventInternal(name, message, ex, instruction);
        }

        public void WriteTargetWarningEvent(IServer target, string message, Exception ex, string instruction)
        {
            string name = GetTargetName(target);
            this.WriteTargetWarningEventInternal(name, message, ex, instruction);
        }

        /// <summary>
        /// Instruction variant for targets; it sends CommonWarningEventId with the resolved name as
        /// Target.
        /// </summary>
        private void WriteTargetWarningEventInternal(string targetName, string message, Exception ex, string instruction)
        {
            Event ev = new Event()
            {
                LorveraEventId = LorveraEventId.CommonWarningEventId,
                SqlaEventId = SqlaEventId.None,
                Type = EventType.Warning,
                ManagedObject = GetMoName(),
                Target = targetName,
                TaskId = _taskId,
                Parameters = new string[] { GetParamString(message, ex, instruction) }
            };

            _healthProvider.AddEvent(ev);
        }

        public void WriteErrorEvent(string message, Exception ex, string instruction)
        {
            Event ev = new Event()
            {
                LorveraEventId = LorveraEventId.CommonErrorEventId,
                SqlaEventId = SqlaEventId.None,
                Type = EventType.Error,
                ManagedObject = GetMoName(),
                Target = AllTargetGuid,
                TaskId = _taskId,
                Parameters = new string[] { GetParamString(message, ex, instruction) }
            };

            _healthProvider.AddEvent(ev);
        }

        public void WriteTargetErrorEvent(string target, string message, Exception ex, string instruction)
        {
            string name = GetTargetName(target);
            this.WriteTargetErrorEventInternal(name, message, ex, instruction);
        }

        public void WriteTargetErrorEvent(IServer target, string message, Exception ex, string instruction)
        {
            string name = GetTargetName(target);
            this.WriteTargetErrorEventInternal(name, message, ex, instruction);
        }

        /// <summary>
        /// Instruction variant for target errors; it sends CommonErrorEventId with the resolved
        /// name as Target.
        /// </summary>
        private void WriteTargetErrorEventInternal(string targetName, string message, Exception ex, string instruction)
        {
            Event ev = new Event()
            {
                LorveraEventId = LorveraEventId.CommonErrorEventId,
                SqlaEventId = SqlaEventId.None,
                Type = EventType.Error,
                ManagedObject = GetMoName(),
                Target = targetName,
                TaskId = _taskId,
                Parameters = new string[] { GetParamString(message, ex, instruction) }
            };

            _healthProvider.AddEvent(ev);
        }

        /// <summary>
        /// Prefers the configured name; a null or empty name falls back to _moId.
        /// </summary>
        private string GetMoName()
        {
            if (String.IsNullOrEmpty(_moName))
                return _moId;

            return _moName;
        }

        /// <summary>
        /// Returns the scope item's Name when the scope provider knows the target, and otherwise
        /// the input string unchanged.
        /// </summary>
        private string GetTargetName(string target)
        {
            IItemInfo item = _scopeProvider.GetItem(target);
            if(item == null)
                return target;

            return item.Name;
        }

        /// <summary>
        /// When no item is found, the server's own Name is used instead.
        /// </summary>
        private string GetTargetName(IServer target)
        {
            IItemInfo item = _scopeProvider.GetItem(target);
            if(item == null)
                return target.Name;

            return item.Name;
        }

        /// <summary>
        /// Appends the exception message when there is one and makes sure the text ends with a
        /// period. For example, "Scan failed" with exception message "Timeout" becomes "Scan failed
        /// Exception message: Timeout.", and "Scan failed" with no exception becomes "Scan
        /// failed.".
        /// </summary>
        private string GetParamString(string message, Exception ex)
        {
            string paramString = ex != null ? message + " Exception message: " + ex.Message : message;
            if(!paramString.EndsWith("."))
                paramString = paramString + ".";
            return paramString;
        }

        /// <summary>
        /// Static because it uses no instance state. Unlike the two-argument form, it does not add
        /// a period to the message itself; only the exception text and the instruction get one.
        /// </summary>
        private static string GetParamString(string message, Exception ex, string instruction)
        {
            // A missing exception or an empty exception message is replaced by a fixed
            // placeholder, so the "Exception message:" label is never left empty.
            string exceptionMessage = ex == null || String.IsNullOrEmpty(ex.Message) 
                ? "No error description available" 
                : ex.Message;

            if(!exceptionMessage.EndsWith("."))
                exceptionMessage = exceptionMessage + ".";


            // Without an instruction the result ends after the exception text, e.g. "Scan failed
            // Exception message:" + NewLine + "No error description available.".
            if (String.IsNullOrEmpty(instruction))
            {
                return  message + " Exception message:" + Environment.NewLine + exceptionMessage;
            }

            string instr = instruction.EndsWith(".") ? instruction : instruction + ".";

            // With the instruction "Check access", the result is the message, the label, a
            // newline, the exception text, a blank line and then "Check access.".
            string paramString = message + " Exception message:" + Environment.NewLine +
                   exceptionMessage + Environment.NewLine + Environment.NewLine +
                   instr;

            return paramString;
        }
    }
}
