/*
 * Carries the AAL settings that XmlSerializer reads from and writes to AALsettings.xml. The field
 * initializers act as defaults when the file or an element is missing.
 */
namespace Ellavan.ADA.Common.AAL
{
	public class AdminAuditLogSettings
	{
		private int eventOffsetMilliseconds = 60000;
		private int valueLengthLimit = 1000;
		/// <summary>
		/// XmlSerializer needs this public parameterless constructor.
		/// </summary>
		public AdminAuditLogSettings()
		{
		}

		public int EventOffsetMilliseconds
		{
			get { return eventOffsetMilliseconds; }
			set { eventOffsetMilliseconds = value; }
		}

		public int ValueLengthLimit
		{
			get { return valueLengthLimit; }
			set { valueLengthLimit = value; }
		}
	}
}
