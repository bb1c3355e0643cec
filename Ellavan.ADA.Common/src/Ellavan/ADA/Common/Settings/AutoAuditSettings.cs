/*
 * Two settings shapes share the XML root name "AutoAuditSettings": the legacy one stores the log
 * size in bytes, the newer one in kilobytes.
 */
using System.Xml.Serialization;

namespace Ellavan.ADA.Common.Settings {
	[XmlRoot("AutoAuditSettings")]
	public class AutoAuditLegacySettings {
		private int logSize;
		public int MaxLogSizeBytes
		{
			get { return this.logSize; }
			set { this.logSize = value; }
		}
	}

    [System.Serializable]
    public class AutoAuditSettings
    {
        /// <summary>
        /// Starts at -1, so an instance whose size was never set reports -1.
        /// </summary>
        private int logSize = -1;
        public int MaxLogSizeKb
        {
            get { return this.logSize; }
            set { this.logSize = value; }
        }
    }
}
