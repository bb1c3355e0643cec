/*
 * Holds four mutable mailbox counters by kind. MailboxStatisticsOperation fills a fresh instance
 * during each enumeration and passes it to its result handler.
 */
namespace Ellavan.O365.MailboxAudit
{
	/// <summary>
	/// Calculates mailbox statistics
	/// </summary>
	public class MailboxStatistics
	{
		/// <summary>
		/// All counters start at zero, so a new instance means nothing counted yet.
		/// </summary>
		private int _userMailboxCount;
		private int _sharedMailboxCount;
		private int _roomMailboxCount;
		private int _equipmentMailboxCount;

		public int UserMailboxCount { get => _userMailboxCount; set => _userMailboxCount = value; }
		public int SharedMailboxCount { get => _sharedMailboxCount; set => _sharedMailboxCount = value; }
		public int RoomMailboxCount { get => _roomMailboxCount; set => _roomMailboxCount = value; }
		public int EquipmentMailboxCount { get => _equipmentMailboxCount; set => _equipmentMailboxCount = value; }
	}
}
