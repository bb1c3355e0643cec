// Written from the callers in 011 Ellavan.ADA.Common: the LogonSessionManagement assembly is not in the
// first commit. Only the members 011 calls.
using System;

namespace LogonSessionManagement.Interfaces
{
	/// <summary>A processing session of one context: files registered, then committed.</summary>
	public interface ILogonProcessingSession : IDisposable
	{
		void RegisterFile(string fileName);
		void Commit();
	}
}

namespace LogonSessionManagement.Interfaces.LogonSession
{
	/// <summary>Kind (interactive, remote) and state (closed, not closed) of a session.</summary>
	[Flags]
	public enum SessionType
	{
		Interactive = 1,
		Remote = 2,
		Closed = 4,
		NotClosed = 8
	}

	/// <summary>The address a session came from.</summary>
	public class FromAddressInfo
	{
		public string FromAddress { get; set; }
		public string MAC { get; set; }
	}

	/// <summary>One session of a user.</summary>
	public class UserFromAddress
	{
		public FromAddressInfo From { get; set; }
		public DateTime? SessionStartDate { get; set; }
		public DateTime? SessionEndDate { get; set; }
	}

	/// <summary>Sessions active at a time, with optional filters.</summary>
	public class SessionQuery
	{
		public SessionQuery(DateTime when)
		{
			When = when;
		}

		public DateTime When { get; private set; }
		public string Computer { get; set; }
		public string UserName { get; set; }
		public string UserDomain { get; set; }
		public SessionType SessionType { get; set; }
		public long? LogonID { get; set; }
	}
}

namespace LogonSessionManagement.Retention
{
	using LogonSessionManagement.Interfaces.LogonSession;

	/// <summary>How the retention periods are counted (ADChangeReporterKeys.LogonRetentionMethod).</summary>
	public enum RetentionMethod
	{
		Days,
		Quantity
	}

	/// <summary>Sessions of a state older than a date.</summary>
	public class RetentionCondition
	{
		public RetentionCondition(DateTime date, SessionType sessionType)
		{
			Date = date;
			SessionType = sessionType;
		}

		public DateTime Date { get; private set; }
		public SessionType SessionType { get; private set; }
	}
}
