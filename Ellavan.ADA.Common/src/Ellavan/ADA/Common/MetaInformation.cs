/*
 * Holds the upload batch size and the retry count, delay and delay multiplier as plain integers.
 * Each property only stores and returns its field with no checks, so every value is zero until
 * set.
 */
namespace Ellavan.ADA.Common
{
	public class MetaInformation
	{
		public int ActivityRecordUploadBatchSize
		{
			get
			{
				return mActivityRecordUploadBatchSize;
			}
			set
			{
				mActivityRecordUploadBatchSize = value;
			}
		}

		public int AuditCoreCopyRetryCount
		{
			get
			{
				return mAuditCoreCopyRetryCount;
			}
			set
			{
				mAuditCoreCopyRetryCount = value;
			}
		}

		public int AuditCoreCopyRetryDelayMilliseconds
		{
			get
			{
				return mAuditCoreCopyRetryDelayMilliseconds;
			}
			set
			{
				mAuditCoreCopyRetryDelayMilliseconds = value;
			}
		}

		/// <summary>
		/// The multiplier is only stored here; how it scales the delay is up to the code that reads
		/// it.
		/// </summary>
		public int AuditCoreCopyRetryDelayMultiplier
		{
			get
			{
				return mAuditCoreCopyRetryDelayMultiplier;
			}
			set
			{
				mAuditCoreCopyRetryDelayMultiplier = value;
			}
		}

		private int mActivityRecordUploadBatchSize;
		private int mAuditCoreCopyRetryCount;
		private int mAuditCoreCopyRetryDelayMilliseconds;
		private int mAuditCoreCopyRetryDelayMultiplier;
	}
} 
