/*
 * Holds the updater's tunable values, each with an in-code default and a public setter that stores
 * any value unchecked. Thread priority is stored as an int so that it serializes to XML.
 */
using System.Threading;
using System.Xml.Serialization;
using Ellavan.ADA.Common;
using Ellavan.Common.Services;

namespace Ellavan.ADA.SitServiceWorkflow
{
	public class SitServiceUpdaterSettings
	{
		/// <summary>
		/// ThreadPriority.BelowNormal converts to 1.
		/// </summary>
		public const int ThreadPriorityIntDefault = (int) ThreadPriority.BelowNormal;

		/// <summary>
		/// Defaults: 10000 objects per request, 10000 per commit, 45000 membership records, and 3
		/// retention days.
		/// </summary>
		int snapshotObjectsBatchSize = 10000;

		int snapshotObjectsIntermediateBatchSize = 10000;

		int membershipRecordsBatchSize = 45000;

		int bdRetentionDays = 3;

		bool useDnToNt4Cache = true;

		int threadPriorityInt = ThreadPriorityIntDefault;

		public SitServiceUpdaterSettings()
		{
		}

		/// <summary>
		///     The number of objects to be uploaded into State-In-Time storage by one request.
		/// </summary>
		public int SnapshotObjectsBatchSize
		{
			get
			{
				return snapshotObjectsBatchSize;
			}
			set { snapshotObjectsBatchSize = value; }
		}


		/// <summary>
		///     The number of objects to be written into SQL database by one commit.
		/// </summary>
		public int SnapshotObjectsIntermediateBatchSize
		{
			get
			{
				return snapshotObjectsIntermediateBatchSize;
			}
			set { snapshotObjectsIntermediateBatchSize = value; }
		}

		/// <summary>
		///     The number of uploaded objects which memberships are handled at once.
		/// </summary>
		public int MembershipRecordsBatchSize
		{
			get
			{
				return membershipRecordsBatchSize;
			}
			set { membershipRecordsBatchSize = value; }
		}

		public int BdRetentionDays
		{
			get
			{
				return bdRetentionDays;
			}
			set
			{
				bdRetentionDays = value;
			}
		}

		public bool UseDnToNt4Cache
		{
			get
			{
				return useDnToNt4Cache;
			}
			set
			{
				useDnToNt4Cache = value;
			}
		}


		public int ThreadPriorityInt
		{
			get
			{
				return threadPriorityInt;
			}

			set
			{
				threadPriorityInt = value;
			}
		}

		/// <summary>
		/// Excluded from XML; only ThreadPriorityInt is serialized. Each read converts the stored
		/// int with EnumExtensions.Parse and passes BelowNormal as the second argument.
		/// </summary>
		[XmlIgnore]
		public ThreadPriority ThreadPriority
		{
			get
			{
				return Ellavan.Common.Services.EnumExtensions.Parse(ThreadPriorityInt, ThreadPriority.BelowNormal);
			}
		}


		/// <summary>
		/// Lists every setting on one verbatim string, so the line breaks and tabs from the source
		/// become part of the text.
		/// </summary>
		public override string ToString()
		{
			var res = $@"SnapshotObjectsBatchSize: {SnapshotObjectsBatchSize};
							SnapshotObjectsIntermediateBatchSize: {SnapshotObjectsIntermediateBatchSize};
							MembershipRecordsBatchSize: {MembershipRecordsBatchSize};
							BdRetentionDays: {BdRetentionDays};
							UseDnToNt4Cache: {UseDnToNt4Cache};
							ThreadPriorityInt: {ThreadPriorityInt}.";
			return res;
		}
	}
}
