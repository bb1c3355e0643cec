using System;

namespace Ellavan.ADA.Common.Logging
{
	/// <summary>
	/// Power-of-two values, so providers can be combined with bitwise OR.
	/// </summary>
	[Flags]
	public enum ChangeProviderType
	{
		None = 0,
		Common = 1,
		ActiveDirectory = 2,
		GroupPolicy = 4,
		ExchangeServers = 8,
		// Sources that the records of the audit-policy steps and the agent clean-up are tagged with
		// (by name); Full stands for every provider.
		SilentAutoAudit = 16,
		Agent = 32,
		// Sources of the records that Ellavan.ADA.Workflow (026) tags by name.
		EventLog = 64,
		EventCollector = 128,
		ADWS = 256,
		WinAuditDomain = 512,
		Local = 1024,
		// Sources of the records that 006 (AD analyzer, change reporter, membership) and 022 (state-in-time
		// service) tag.
		ActiveDirectoryAnalyzer = 2048,
		ADChangeReporter = 4096,
		Membership = 8192,
		StateInTime = 16384,
		StateInTimeService = 32768,
		// The DirSync matcher's records (014), and the name it gives the AD change reporter.
		DirSync = 65536,
		// The Exchange collector (015) tags its records under these names: its own, and the native AD
		// changes it reads.
		ActiveDirectoryNative = 131072,
		ExchCollector = ExchangeServers,
		ADAnalyzer = ActiveDirectoryAnalyzer,
		ADCR = ADChangeReporter,
		AD = ActiveDirectory,
		Exchange = ExchangeServers,
		// Sources the group policy collector (017) tags its records with.
		GpProvider = 262144,
		GPOStateIn = 524288,
		GroupPolicyCollector = 1048576,
		GpTemplate = 2097152,
		ChangeProvider = 4194304,
		BackwardADAnalyzer = 8388608,
		AuditCore = 16777216,
		Unknown = None,
		// The state-in-time service (024) tags its records with this name.
		StorageAudit = 33554432,
		Full = Common | ActiveDirectory | GroupPolicy | ExchangeServers
	}
}
