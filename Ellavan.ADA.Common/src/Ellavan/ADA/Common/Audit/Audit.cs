/*
 * Plain data holders for audit and security-log settings and for the outcome of one audit
 * configuration step. Each class only stores values through get/set properties and does no work of
 * its own, so callers fill them in and read them back.
 */
using System.Xml.Serialization;

using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common.Logging;

using Ellavan.Common;
using Ellavan.Common.ComponentStatus;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.Common.Audit
{
	/// <summary>
	/// Pairs each setting with a flag. The flags start false, and nothing here links a flag to its
	/// value, so callers must set both.
	/// </summary>
	public class ResultsData
	{
		/// <summary>
		/// Numeric settings start at -5, not 0, until a caller assigns them.
		/// </summary>
		private int retention = -5;
		private int maxSize = -5;
		private bool ifNeedSetRetention = false;
		private bool ifNeedSetMaxSize = false;

		public ResultsData()
		{
		}

		public bool IfNeedSetRetention
		{
			get { return ifNeedSetRetention; }
			set { ifNeedSetRetention = value; }
		}

		public bool IfNeedSetMaxSize
		{
			get { return ifNeedSetMaxSize; }
			set { ifNeedSetMaxSize = value; }
		}

		public int Retention
		{
			get { return retention; }
			set { retention = value; }
		}
		public int MaxSize
		{
			get { return maxSize; }
			set { maxSize = value; }
		}
	}

	/// <summary>
	/// This is a configurations of Security logs.
	/// </summary>
	public class SecLogData
	{
		/// <summary>
		/// As in ResultsData, the numeric fields start at -5 and both flags start false.
		/// </summary>
		private int logSizeNow = -5;
		private int savedHours = -5;
		private int memoryNeed = -5;
		private bool ifClearLog = false;
		private bool ifFullLog = false;

		public SecLogData()
		{
		}

		public int LogSizeNow
		{
			get { return logSizeNow; }
			set { logSizeNow = value; }
		}

		public int SavedHours
		{
			get { return savedHours; }
			set { savedHours = value; }
		}

		public bool IfClearLog
		{
			get { return ifClearLog; }
			set { ifClearLog = value; }
		}
		public bool IfFullLog
		{
			get { return ifFullLog; }
			set { ifFullLog = value; }
		}
		public int MemoryNeed
		{
			get { return memoryNeed; }
			set { memoryNeed = value; }
		}
	}

	/// <summary>
	/// Represents the result of applying single audit configuration.
	/// </summary>
	public class SingleAuditStepResult
	{
		bool configured;
		string serverOrDomainName;
		ChangeProviderType providerType;

		/// <summary>
		/// A new result starts as configured with the Common provider type, and ServerOrDomainName
		/// stays null until set.
		/// </summary>
		public SingleAuditStepResult()
		{
			Configured = true;
			ProviderType = ChangeProviderType.Common;
		}

		public bool Configured
		{
			get { return configured; }
			set { configured = value; }
		}
		public string ServerOrDomainName
		{
			get { return serverOrDomainName; }
			set { serverOrDomainName = value; }
		}
		public ChangeProviderType ProviderType
		{
			get { return providerType; }
			set { providerType = value; }
		}
	}
}
