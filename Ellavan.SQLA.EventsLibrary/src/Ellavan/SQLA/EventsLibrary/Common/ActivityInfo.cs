/*
 * Pairs a sequence of read-only activity records with a trace position; both are set once in the
 * constructor and exposed unchanged.
 */
using System.Collections.Generic;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

namespace Ellavan.SQLA.EventsLibrary.Common
{
	public class ActivityInfo
	{
        private readonly IEnumerable<IReadOnlyActivityRecord> _activityRecords;
		private readonly TracePosition _position;

        public ActivityInfo(IEnumerable<IReadOnlyActivityRecord> activityRecords, TracePosition position)
		{
            _activityRecords = activityRecords;
			_position = position;
		}

        /// <summary>
        /// Returns the stored sequence itself, so a lazy enumerable is evaluated again each time it
        /// is enumerated.
        /// </summary>
        public IEnumerable<IReadOnlyActivityRecord> ActivityRecords => _activityRecords;

		public TracePosition Position => _position;
	}
}
