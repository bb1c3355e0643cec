/*
 * XML shape of the stored last-notification time: a MessageThrottlingNotification root with one
 * Timestamp element.
 */
using System;
using System.Xml.Serialization;

namespace Ellavan.Auditing.Services
{
	[XmlRoot("MessageThrottlingNotification", Namespace = null, IsNullable = false)]
	public class MessageThrottlingNotificationRecord
	{
		private DateTime lastMessageTimestamp;
		/// <summary>
		/// Lats timestamp of processed record
		/// </summary>
		[XmlElement(ElementName = "Timestamp")]
		public DateTime Timestamp
		{
			get
			{
				return lastMessageTimestamp;
			}
		  set
		  {
		    lastMessageTimestamp = value;
		  }
		}
	}
}
