/*
 * Holds the usage statistics switch, the send period and a bit-flag set of enabled Teams metrics.
 * Enabled and SendPeriod are fixed at construction, while EnabledTeamsMetrics has a setter and can
 * be changed later.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Config
{
	public class UsageStatisticsConfiguration
	{
		/// <summary>
		/// Members are single bits that combine with |. The aliases below reuse earlier values, so
		/// OwnersCount equals OwnerUsers and HasFlag gives the same answer for either name.
		/// </summary>
		[Flags]
		public enum TeamsMetrics : ulong
		{
			None = 0uL,
			AllUsers = 1uL,
			OwnerUsers = 2uL,
			MemberUsers = 4uL,
			GuestUsers = 8uL,
			TeamCount = 0x10uL,
			TotalFileSize = 0x20uL,
			MFAEnabled = 0x40uL,
			/// <summary>
			/// AllMetrics is 0x1|0x2|0x4|0x8|0x10|0x20|0x40 = 0x7F, which covers the first seven
			/// bits only; Guests (0x80) and every later flag fall outside it.
			/// </summary>
			AllMetrics = 0x7FuL,
			// The SharePoint Online collector's (126) names for the metrics above and the Teams
			// metrics it adds.
			OwnersCount = OwnerUsers,
			MembersCount = MemberUsers,
			GuestUsersCount = GuestUsers,
			Teams = TeamCount,
			StorageUsed = TotalFileSize,
			Guests = 0x80uL,
			TeamDefChannel = 0x100uL,
			TeamDefChannelGuests = 0x200uL,
			PrivateChannels = 0x400uL,
			SharedChannels = 0x800uL,
			OneOnOneChatClassificationRefiners = 0x1000uL,
			ChatClassificationRefiners = 0x2000uL,
			PrivateChannelClassificationRefiners = 0x4000uL,
			SharedChannelClassificationRefiners = 0x8000uL,
			TeamClassificationRefiners = 0x10000uL,
			/// <summary>
			/// All sets bits 0 through 16, which is 2^17 - 1 = 0x1FFFF, covering every member up to
			/// TeamClassificationRefiners (0x10000). A new flag above that bit needs All widened.
			/// </summary>
			All = 0x1FFFFuL
		}

		private readonly bool enabled;

		private readonly TimeSpan sendPeriod;

		private TeamsMetrics enabledTeamsMetrics;

		public bool Enabled
		{
			get
			{
				return enabled;
			}
		}

		public TimeSpan SendPeriod
		{
			get
			{
				return sendPeriod;
			}
		}

		public TeamsMetrics EnabledTeamsMetrics
		{
			get
			{
				return enabledTeamsMetrics;
			}
			set
			{
				enabledTeamsMetrics = value;
			}
		}

		public UsageStatisticsConfiguration(bool enabled, TimeSpan sendPeriod, TeamsMetrics teamsMetrics)
		{
			this.enabled = Throw.IfNullElseReturn(enabled, "enabled");
			this.sendPeriod = Throw.IfNullElseReturn(sendPeriod, "sendPeriod");
			EnabledTeamsMetrics = Throw.IfNullElseReturn(teamsMetrics, "teamsMetrics");
		}
	}
}
