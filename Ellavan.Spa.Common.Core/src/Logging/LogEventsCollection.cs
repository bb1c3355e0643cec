/*
 * Collects appended events into a collection supplied by the caller and exposes that same
 * collection through Items. Flush and Dispose do nothing, and null records are refused.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.Logging
{
	public sealed class LogEventsCollection : IDataSetWriter<LogEventInfo>
	{
        #region Constructors

	    public LogEventsCollection(ICollection<LogEventInfo> items)
		{
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }
		    // The collection is kept, not copied, so additions made elsewhere also show in Items.
		    _items = items;
		}

        #endregion

        public IEnumerable<LogEventInfo> Items
        {
            get { return _items; }
        }

        public void AppendRecord(LogEventInfo record)
		{
			if (record == null)
			{
				throw new ArgumentNullException("record");
			}
            
            _items.Add(record);
		}

		public void Flush()
		{
		}

		public void Dispose()
		{
		}

        #region Private fields

		private readonly ICollection<LogEventInfo> _items;

        #endregion
    }
}
