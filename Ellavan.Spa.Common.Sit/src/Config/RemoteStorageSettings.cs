/*
 * Immutable record of remote storage settings: a path, a custom-account flag, an Account and a
 * retention period, all fixed at construction. The constructor does not link the flag to the
 * account, so an Account is kept even when useCustomAccount is false, and a null path or account
 * is stored unchanged.
 */
namespace Ellavan.Spa.Common.Sit.Config
{
	internal class RemoteStorageSettings
	{
		private readonly string path;

		private readonly bool useCustomAccount;

		private readonly Account account;

		private readonly int retentionPeriod;

		public string Path
		{
			get
			{
				return path;
			}
		}

		public bool UseCustomAccount
		{
			get
			{
				return useCustomAccount;
			}
		}

		public Account Account
		{
			get
			{
				return account;
			}
		}

		public int RetentionPeriod
		{
			get
			{
				return retentionPeriod;
			}
		}

		public RemoteStorageSettings(string path, bool useCustomAccount, Account account, int retentionPeriod)
		{
			this.path = path;
			this.useCustomAccount = useCustomAccount;
			this.account = account;
			this.retentionPeriod = retentionPeriod;
		}
	}
}
