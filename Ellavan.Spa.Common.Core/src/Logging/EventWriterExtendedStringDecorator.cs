/*
 * Prepends a configured, ordered list of strings to the parameters of each log event, then hands
 * the event to a wrapped writer. A lock policy guards the list, and both the property and the
 * record path use it, so the list can be replaced while events are being written. Each record
 * reads the list under that lock and gets its own copy of the event. Flush and Dispose go straight
 * to the wrapped writer.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.Logging
{
    public class EventWriterExtendedStringDecorator : IDataSetWriter<LogEventInfo>
    {
        public EventWriterExtendedStringDecorator(
            IDataSetWriter<LogEventInfo> target,
            IEnumerable<string> extendedStrings,
            ILockPolicy lockPolicy)
            : this()
        {
            _target = Throw.IfNullElseReturn(target, "target");
            _lockPolicy = Throw.IfNullElseReturn(lockPolicy, "lockPolicy");

            _extendedStrings.Assign(extendedStrings);
        }

        /// <summary>
        /// The form 126 and 143 use: the extra strings are given in order, and the decorator keeps
        /// a lock of its own.
        /// </summary>
        public EventWriterExtendedStringDecorator(IDataSetWriter<LogEventInfo> target, params string[] extendedStrings)
            : this(target, extendedStrings, new global::Ellavan.Common.Sit.LockPolicy.MonitorResourceLock())
        {
        }

        private EventWriterExtendedStringDecorator()
        {
            // Runs first through this(), so the list exists before the public constructor fills
            // it.
            _extendedStrings = new List<string>();
        }

        public IEnumerable<string> ExtendedStrings
        {
            get
            {
                // Returns a copy made under the lock, so callers can enumerate it while another
                // thread replaces the list.
                return _lockPolicy.ExecuteWithLock(GetExtendedStringsCopy);
            }
            set
            {
                _lockPolicy.ExecuteWithLock(
                    () =>
                    {
                        _extendedStrings.Assign(value);
                    });
            }
        }

        public void AppendRecord(LogEventInfo record)
        {
            _target.AppendRecord(GetDecoratedLogEvent(record));
        }

        private LogEventInfo GetDecoratedLogEvent(LogEventInfo source)
        {
            // Holds the lock across the count check and the loop, so a concurrent setter cannot
            // change the list partway through the inserts.
            using (new AutoLock(_lockPolicy))
            {
                if (_extendedStrings.Count <= 0)
                {
                    // With no strings, the caller's own event object is forwarded, not a copy.
                    return source;
                }

                // The copy has its own parameter list, so inserting into it does not alter the
                // caller's event.
                var result = new LogEventInfo(source);
                var endInsertionsPosition = 0;
                foreach (var extendedString in _extendedStrings)
                {
                    // Moving the position up by one keeps the strings in list order ahead of the
                    // original parameters: strings ["A", "B"] and parameters ["x"] give ["A", "B",
                    // "x"].
                    result.Parameters.Insert(endInsertionsPosition, extendedString);
                    endInsertionsPosition++;
                }

                return result;
            }
        }

        public void Flush()
        {
            _target.Flush();
        }

        public void Dispose()
        {
            _target.Dispose();
        }

        private ICollection<string> GetExtendedStringsCopy()
        {
            return new List<string>(_extendedStrings);
        }

        #region Private fields

        private readonly IDataSetWriter<LogEventInfo> _target;
        private readonly ICollection<string> _extendedStrings;
        private readonly ILockPolicy _lockPolicy;

        #endregion
    }
}
