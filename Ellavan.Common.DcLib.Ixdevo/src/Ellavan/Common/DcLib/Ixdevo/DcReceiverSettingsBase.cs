/*
 * Holds receiver tuning values: four batch or page sizes, a ratio, four time intervals and two
 * flags, each a plain get/set property over a private field with no validation. DefaultSettings
 * builds a fresh instance and fills it through SetDefault, which can also reset an existing
 * instance in place. Clone gives an independent copy because every field is a value type.
 */
using System;

namespace Ellavan.Common.DcLib.Ixdevo
{
    public class DcReceiverSettingsBase: IDcReceiverSettingsBase, ICloneable
    {
		private int _documentReadPageSize;
		private int _documentStoreBatchSize;
		private int _documentRemoveBatchSize;
		private int _documentSearchBatchSize;
		private double _vacuumRatio;
		private TimeSpan _emptySourceReadInterval;
		private TimeSpan _sourceListUpdateInterval;
		private TimeSpan _oldDataRetention;
		private TimeSpan _oldDataDeleteInterval;
		private bool _throwBusyException;
		private bool _dbExclusiveLock;

		public int DocumentReadPageSize
		{
			get { return _documentReadPageSize; }
			set { _documentReadPageSize = value; }
		}
		public int DocumentStoreBatchSize
		{
			get { return _documentStoreBatchSize; }
			set { _documentStoreBatchSize = value; }
		}
		public int DocumentRemoveBatchSize
		{
			get { return _documentRemoveBatchSize; }
			set { _documentRemoveBatchSize = value; }
		}
		public int DocumentSearchBatchSize
		{
			get { return _documentSearchBatchSize; }
			set { _documentSearchBatchSize = value; }
		}
		public double VacuumRatio
		{
			get { return _vacuumRatio; }
			set { _vacuumRatio = value; }
		}
		public TimeSpan EmptySourceReadInterval
		{
			get { return _emptySourceReadInterval; }
			set { _emptySourceReadInterval = value; }
		}
		public TimeSpan SourceListUpdateInterval
		{
			get { return _sourceListUpdateInterval; }
			set { _sourceListUpdateInterval = value; }
		}
		public TimeSpan OldDataRetention
		{
			get { return _oldDataRetention; }
			set { _oldDataRetention = value; }
		}
		public TimeSpan OldDataDeleteInterval
		{
			get { return _oldDataDeleteInterval; }
			set { _oldDataDeleteInterval = value; }
		}
		public bool ThrowBusyException
		{
			get { return _throwBusyException; }
			set { _throwBusyException = value; }
		}
		public bool DbExclusiveLock
		{
			get { return _dbExclusiveLock; }
			set { _dbExclusiveLock = value; }
		}

		/// <summary>
		/// Each read creates a new object, so a caller that changes the returned settings does not
		/// alter the defaults seen by other callers.
		/// </summary>
		public static DcReceiverSettingsBase DefaultSettings
		{
			get
			{
				DcReceiverSettingsBase res = new DcReceiverSettingsBase();
				SetDefault(res);
				return res;
			}
		}
		/// <summary>
		/// Overwrites all eleven properties, so any earlier values on the passed instance are lost;
		/// a null argument throws NullReferenceException at the first assignment.
		/// </summary>
		public static void SetDefault(DcReceiverSettingsBase dcrs)
		{
			dcrs.DocumentReadPageSize = 5000;
			dcrs.DocumentStoreBatchSize = 2000;
			dcrs.DocumentRemoveBatchSize = 1000;
			dcrs.DocumentSearchBatchSize = 500;
			dcrs.VacuumRatio = 0.2;
			dcrs.EmptySourceReadInterval = TimeSpan.FromMinutes(5);
			dcrs.SourceListUpdateInterval = TimeSpan.FromMinutes(5);
			dcrs.OldDataRetention = TimeSpan.FromHours(24);
			dcrs.OldDataDeleteInterval = TimeSpan.FromMinutes(60);
			dcrs.ThrowBusyException = false;
			dcrs.DbExclusiveLock = true;
		}


		/// <summary>
		/// MemberwiseClone copies every field; because these are ints, a double, TimeSpans and
		/// bools, the clone shares no state with the original and either can be changed
		/// independently.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
