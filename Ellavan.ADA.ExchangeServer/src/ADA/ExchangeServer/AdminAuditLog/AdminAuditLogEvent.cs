/*
 * Holds one admin audit log entry mapped to XML: scalar values become attributes of an Event
 * element, parameter, property and account lists become wrapped element lists, and Info and
 * EventId become child elements. Every string field and every list starts empty, never null.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Xml.Serialization;

#endregion

namespace Ellavan.ADA.ExchangeServer.AdminAuditLog
{
	[XmlRoot("Event")]
	public class AdminAuditLogEvent
	{
		[XmlAttribute]
		public string Caller = string.Empty;

		[XmlAttribute]
		public string Cmdlet = string.Empty;

		[XmlAttribute]
		public string ObjectModified = string.Empty;

		/// <summary>
		/// Excluded from the XML, so its value is lost when an event is written and read back.
		/// </summary>
		[XmlIgnore]
		public string ObjectModifiedInternal = string.Empty;

		[XmlAttribute]
		public string OriginatingServer = string.Empty;

		/// <summary>
		/// The run date is stored as text under the attribute name RunDate; the RunDate property
		/// parses it on demand.
		/// </summary>
		[XmlAttribute("RunDate")]
		public string RunDateUTC = string.Empty;

		[XmlAttribute]
		public string Succeeded = string.Empty;

		[XmlAttribute]
		public string Error = string.Empty;

		[XmlAttribute]
		public string Identity = string.Empty;

		[XmlArrayItem("Parameter")]
		[XmlArray("CmdletParameters")]
		public List<CmdletParameter> CmdletParameters = new List<CmdletParameter>();

		[XmlArrayItem("Property")]
		[XmlArray("ModifiedProperties")]
		public List<ModifiedProperty> ModifiedProperties = new List<ModifiedProperty>();

		[XmlArray("UserGuid")]
		[XmlArrayItem("Account")]
		public List<UserFormat> UserGuid = new List<UserFormat>();

		[XmlArrayItem("Account")]
		[XmlArray("UserNT4")]
		public List<UserFormat> UserNT4 = new List<UserFormat>();

		[XmlArrayItem("Account")]
		[XmlArray("UserCN")]
		public List<UserFormat> UserCN = new List<UserFormat>();

		[XmlArrayItem("Account")]
		[XmlArray("UserDN")]
		public List<UserFormat> UserDN = new List<UserFormat>();

		[XmlArrayItem("Account")]
		[XmlArray("UserUPN")]
		public List<UserFormat> UserUPN = new List<UserFormat>();

		[XmlArray("UserDisplayName")]
		[XmlArrayItem("Account")]
		public List<UserFormat> UserDisplayName = new List<UserFormat>();

		[XmlAttribute]
		public bool ExternalAccess { get; set; }

		[XmlElement]
		public string Info { get; set; }

		[XmlElement]
		public int EventId { get; set; }

		/// <summary>
		/// Returns the text after the first CmdletStrings.Tilda, or the whole name when none is
		/// present; a Tilda at the very end gives an empty string.
		/// </summary>
		[XmlIgnore]
		public string CmdletNameWithoutPrefix
		{
			get
			{
				int i = this.Cmdlet.IndexOf(CmdletStrings.Tilda);
				if (i == -1)
				{
					return Cmdlet;
				}
				return Cmdlet.Substring(i + 1);
			}
		}

		private DateTime m_rundate;
		[XmlIgnore]
		public DateTime RunDate
		{
			get
			{
				// The parsed value is cached with default(DateTime) as the not-yet-parsed marker,
				// so later changes to RunDateUTC are not seen; an empty RunDateUTC makes
				// Convert.ToDateTime throw FormatException.
				if (m_rundate == default(DateTime))
					m_rundate = Convert.ToDateTime(RunDateUTC).ToUniversalTime();
				
				return this.m_rundate;
			}
		}
	}
}
