/*
 * Inserts ContainerName as the first parameter of every event. For events whose Id is in the
 * configured special list, it also inserts the local machine name right after it. The changed copy
 * goes on through the base decorator's AppendRecordDecorated, and the caller's event is left
 * unchanged.
 */
using System.Linq;
using Ellavan.Spa.Common.Data;


using System;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;

namespace Ellavan.Spa.Common.Core.Logging
{
	public class EventWriterHostDecorator : EventWriterDecorator
	{
        #region Constructors

	    public EventWriterHostDecorator(
            IDataSetWriter<LogEventInfo> target,
            int[] specialInsertionStringIds)
            : base(target)
        {
            if (specialInsertionStringIds == null)
            {
                throw new ArgumentNullException("specialInsertionStringIds");
            }

            _specialInsertionStringIds = specialInsertionStringIds;
        }

        #endregion
        
	    public string ContainerName { get; set; }

        protected override void AppendRecordDecorated(LogEventInfo record)
        {
            base.AppendRecordDecorated(InsertComputerNames(record));
        }

        private LogEventInfo InsertComputerNames(LogEventInfo source)
        {
            var result = new LogEventInfo(source);

            // This insert comes before the machine name so that index 1 lands after the container
            // name: parameters ["x"] on a special event become [ContainerName, machine name, "x"].
            // An unset ContainerName is inserted as null.
            result.Parameters.Insert(GetContainerInsertionStringIndex(), ContainerName);
            
            if (IsSpecialMessage(source))
            {
                result.Parameters.Insert(GetMessageAuthorNodeInsertionStringIndex(), GetMessageAuthorNode());
            }

            return result;
        }

        private bool IsSpecialMessage(LogEventInfo source)
        {
            // Searches the array from the start on every record.
            return _specialInsertionStringIds.Contains(source.Id);
        }

        private static int GetContainerInsertionStringIndex()
        {
            return ContainerInsertionStringIndex;
        }

        private static int GetMessageAuthorNodeInsertionStringIndex()
        {
            return MessageAuthorNameInsertionStringIndex;
        }

        private static string GetMessageAuthorNode()
        {
            return MessageAuthorNode;
        }

        #region Private fields

	    private readonly int[] _specialInsertionStringIds;
	    private static readonly int ContainerInsertionStringIndex = 0;
	    private static readonly int MessageAuthorNameInsertionStringIndex = 1;
	    /// <summary>
	    /// Read once, when the type initializes.
	    /// </summary>
	    private static readonly string MessageAuthorNode = Environment.MachineName;
        
        #endregion
    }
}
