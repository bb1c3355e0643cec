/*
 * Holds one snapshot of throttling figures that PowershellThrottlingLimitsParser fills in from
 * key: value text. The budget fields are created with the object and exposed read-only, so the
 * parser writes their Value and Limit in place rather than replacing them. The scalar figures are
 * plain read/write properties. Any figure the parse does not find keeps its default: zero, false,
 * DateTime.MinValue or TimeSpan.Zero.
 */
using System;


namespace Ellavan.Common.Powershell
{
	public class PowershellThrottlingLimits
	{
		/// <summary>
		/// Set when the input has a Budget Type line, and only that line makes the parse report
		/// success.
		/// </summary>
		private string budgetType;

		/// <summary>
		/// Holds the middle part of a three-part slash-separated value, or -1 when the text has
		/// another shape or that part is not a number.
		/// </summary>
		private long balance;

		/// <summary>
		/// Never null: created here and only changed in place afterwards.
		/// </summary>
		private ThrottlingBudget activeRunspaces = new ThrottlingBudget();

		private ThrottlingBudget powerShellCmdletsLeft = new ThrottlingBudget();

		private ThrottlingBudget exchangeCmdletsLeft = new ThrottlingBudget();

		private int cmdletTimePeriod;

		private ThrottlingBudget destructiveCmdletsLeft = new ThrottlingBudget();

		private int destructiveCmdletTimePeriod;

		private int queueDepth;

		private int maxRunspacesTimePeriod;

		private ThrottlingBudget runspacesRemaining = new ThrottlingBudget();

		private DateTime lastTimeFrameUpdate;

		private DateTime lastTimeFrameUpdateDestructiveCmdlets;

		private DateTime lastTimeFrameUpdateMaxRunspaces;

		private bool locked;

		/// <summary>
		/// Read from text in dd.hh:mm:ss form, so 01.02:03:04 is one day, two hours, three minutes
		/// and four seconds.
		/// </summary>
		private TimeSpan lockRemaining;

		public string BudgetType
		{
			get
			{
				return budgetType;
			}
			set
			{
				budgetType = value;
			}
		}

		public ThrottlingBudget ActiveRunspaces => activeRunspaces;

		public long Balance
		{
			get
			{
				return balance;
			}
			set
			{
				balance = value;
			}
		}

		public ThrottlingBudget PowerShellCmdletsLeft => powerShellCmdletsLeft;

		public ThrottlingBudget ExchangeCmdletsLeft => exchangeCmdletsLeft;

		public int CmdletTimePeriod
		{
			get
			{
				return cmdletTimePeriod;
			}
			set
			{
				cmdletTimePeriod = value;
			}
		}

		public ThrottlingBudget DestructiveCmdletsLeft => destructiveCmdletsLeft;

		public int DestructiveCmdletTimePeriod
		{
			get
			{
				return destructiveCmdletTimePeriod;
			}
			set
			{
				destructiveCmdletTimePeriod = value;
			}
		}

		public int QueueDepth
		{
			get
			{
				return queueDepth;
			}
			set
			{
				queueDepth = value;
			}
		}

		public int MaxRunspacesTimePeriod
		{
			get
			{
				return maxRunspacesTimePeriod;
			}
			set
			{
				maxRunspacesTimePeriod = value;
			}
		}

		public ThrottlingBudget RunSpacesRemaining => runspacesRemaining;

		public DateTime LastTimeFrameUpdate
		{
			get
			{
				return lastTimeFrameUpdate;
			}
			set
			{
				lastTimeFrameUpdate = value;
			}
		}

		public DateTime LastTimeFrameUpdateDestructiveCmdlets
		{
			get
			{
				return lastTimeFrameUpdateDestructiveCmdlets;
			}
			set
			{
				lastTimeFrameUpdateDestructiveCmdlets = value;
			}
		}

		public DateTime LastTimeFrameUpdateMaxRunspaces
		{
			get
			{
				return lastTimeFrameUpdateMaxRunspaces;
			}
			set
			{
				lastTimeFrameUpdateMaxRunspaces = value;
			}
		}

		public bool Locked
		{
			get
			{
				return locked;
			}
			set
			{
				locked = value;
			}
		}

		public TimeSpan LockRemaining
		{
			get
			{
				return lockRemaining;
			}
			set
			{
				lockRemaining = value;
			}
		}
	}
}
