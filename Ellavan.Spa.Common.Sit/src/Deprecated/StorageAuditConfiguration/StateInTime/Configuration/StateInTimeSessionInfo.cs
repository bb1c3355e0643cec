// Lost type of this fork of Ellavan.ADA.StorageAuditConfiguration (the Deprecated folder), the same as
// 025's StateInTimeSessionInfo (written there from its callers), here over this fork's StateInTimeState.
using System;
using System.Text;

namespace Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Configuration
{
	/// <summary>
	/// A session is stored as a node named by Identificator with its time as an attribute.
	/// </summary>
	public class StateInTimeSessionInfo
	{
		private Guid identificator;
		private DateTime sessionDateTime;

		public Guid Identificator { get => identificator; set => identificator = value; }
		public DateTime SessionDateTime { get => sessionDateTime; set => sessionDateTime = value; }
		// This fork also keeps how far the zero session's upload to the database got, and when it
		// last completed (StateInTimeConfigurator stores both).
		public Database.ZeroSessionUploadStatus UploadStatus { get; set; }
		public DateTime LastCompletedTime { get; set; }

		public override string ToString()
		{
			var result = new StringBuilder();
			return result.AppendFormat("Identificator:{0}; DateTime:{1}", Identificator, SessionDateTime).ToString();
		}
	}
}
