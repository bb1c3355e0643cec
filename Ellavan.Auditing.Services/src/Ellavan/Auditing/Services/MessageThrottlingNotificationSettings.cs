/*
 * XML-serializable throttling notification settings. Only NotificationIntervalInDays is read from
 * or written to XML. HasSettingsFile and NotificationsEnabled are marked XmlIgnore and are set in
 * code.
 */
using System.Xml.Serialization;

namespace Ellavan.Auditing.Services
{
	[XmlRoot("MessageThrottlingNotificationSettings", Namespace = null, IsNullable = false)]
	public class MessageThrottlingNotificationSettings
	{
		private int notificationIntervalInDays;
		private bool isSettingsFilePresent;
		private bool isNotificationEnabled;

		/// <summary>
		/// Notification interval period in days
		/// </summary>
		[XmlElement(ElementName = "NotificationIntervalInDays")]
		public int NotificationIntervalInDays
		{
			get
			{
				return notificationIntervalInDays;
			}
      set
      {
        notificationIntervalInDays = value;
      }
		}

    /// <summary>
    /// Return true if settings file is present
    /// </summary>
    [XmlIgnore]
    public bool HasSettingsFile
    {
      get
      {
        return isSettingsFilePresent;
      }
      set
      {
        isSettingsFilePresent = value;
      }
    }

    /// <summary>
    /// Being XmlIgnore, this flag is never restored from the settings file. MessageThrottling
    /// checks it first and sends nothing when it is false.
    /// </summary>
    [XmlIgnore]
    public bool NotificationsEnabled
    {
      get
      {
        return isNotificationEnabled;
      }
      set
      {
        isNotificationEnabled = value;
      }
    }
  }
}
