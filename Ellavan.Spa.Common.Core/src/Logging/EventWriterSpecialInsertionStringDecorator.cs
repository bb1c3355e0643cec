/*
 * Inserts the local machine name as the second parameter of events whose Id is in a configured
 * list, and passes every other event through untouched. Marked events are copied first, so the
 * caller's event keeps its original parameters. The result goes on through the base decorator's
 * AppendRecordDecorated.
 */
using System.Linq;
using Ellavan.Spa.Common.Data;
using System;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;

namespace Ellavan.Spa.Common.Core.Logging
{
	public class EventWriterSpecialInsertionStringDecorator : EventWriterDecorator
	{
        #region Constructors

	    public EventWriterSpecialInsertionStringDecorator(
            IDataSetWriter<LogEventInfo> target,
            int[] specialInsertionStringIds)
            : base(target)
        {
            _specialInsertionStringIds = Throw.IfNullElseReturn(specialInsertionStringIds, "specialInsertionStringIds");
        }

        #endregion
        
        protected override void AppendRecordDecorated(LogEventInfo record)
        {
            base.AppendRecordDecorated(InsertComputerNodeToSpecialMessages(record));
        }

        private LogEventInfo InsertComputerNodeToSpecialMessages(LogEventInfo source)
        {
            if (IsSpecialMessage(source))
            {
                var result = new LogEventInfo(source);
                // Index 1 needs at least one existing parameter; on an empty list, List.Insert
                // throws ArgumentOutOfRangeException. Parameters ["a", "b"] become ["a", machine
                // name, "b"].
                result.Parameters.Insert(GetMessageAuthorNameInsertionStringIndex(), GetMessageAuthorNode());
                return result;
            }

            // Unmarked events are forwarded as the same object.
            return source;
        }

        private bool IsSpecialMessage(LogEventInfo source)
        {
            return _specialInsertionStringIds.Contains(source.Id);
        }

        private static int GetMessageAuthorNameInsertionStringIndex()
        {
            return MessageAuthorNameInsertionStringIndex;
        }

        private static string GetMessageAuthorNode()
        {
            return MessageAuthorNode;
        }

        #region Private fields

	    private readonly int[] _specialInsertionStringIds;
	    private static readonly int MessageAuthorNameInsertionStringIndex = 1;
	    private static readonly string MessageAuthorNode = Environment.MachineName;
        
        #endregion
    }
}
