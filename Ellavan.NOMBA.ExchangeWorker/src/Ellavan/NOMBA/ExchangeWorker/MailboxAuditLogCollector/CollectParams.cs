/*
 * Holds the run settings that Init parses from the command-line XML and the stored configuration;
 * Main and the collectors read them. Field initializers give the defaults: 8 connections, 100000
 * events, a result size of 200 and empty trace settings. Init may overwrite these. ToString builds
 * the one-line description Main traces; it leaves out userPwd and lists dbgPause only when it is
 * positive.
 */
namespace Ellavan.NOMBA.ExchangeWorker.MailboxAuditLogCollector
{
	public class CollectParams
	{
		public string serverFQDN;
		public string userName;
		/// <summary>
		/// Holds the plain-text password taken from the stored SecureString.
		/// </summary>
		public string userPwd;

		public string snapshotPath;
		public string errorSnapshotPath;
		public string mbxData;
		public string oldMbxData;

		public string tracePath = string.Empty;
		public string tracePrefix = string.Empty;

		//options
		public int maxConnectionCount = 8;
		public int maxCollectEvents = 100000;
		public uint getMailboxResultSize = 200;

		/// <summary>
		/// Seconds Main sleeps after signalling and before compressing; 0 means no pause.
		/// </summary>
		public int dbgPause;

		public CollectParams()
		{
		}

		public override string ToString()
		{
			string description = string.Empty;

			description += @"serverFQDN: " + serverFQDN;
			description += @"; userName: " + userName;

			description += @"; snapshotPath: " + snapshotPath;
			description += @"; errorSnapshotPath: " + errorSnapshotPath;
			description += @"; mbxData: " + mbxData;
			description += @"; oldMbxData: " + oldMbxData;

			//options
			description += @"; maxConnectionCount: " + maxConnectionCount.ToString();
			description += @"; maxCollectEvents: " + maxCollectEvents.ToString();
			description += @"; getMailboxResultSize: " + getMailboxResultSize.ToString();
			description += @"; tracePrefix: " + tracePrefix;
			description += @"; tracePath: " + tracePath;

			if (dbgPause > 0)
			{
				description += @"; dbgPause: " + dbgPause.ToString();
			}

			return description;
		}
	}
}
