// Missing from the tree: the attribute and child names of the UAVR configuration nodes, written
// from their callers in this assembly; each value is the name itself.
namespace Ellavan.UAVR.ConfigurationModel
{
	public static class AttributeNames
	{
		public const string VideoConfiguration = "VideoConfiguration";
		public const string SessionConfiguration = "SessionConfiguration";
		public const string UserFilterConfiguration = "UserFilterConfiguration";
		public const string ApplicationFilterConfiguration = "ApplicationFilterConfiguration";
		public const string VideoRetentionEnabled = "VideoRetentionEnabled";
		public const string VideoRetentionPeriod = "VideoRetentionPeriod";
		public const string SessionReportInterval = "SessionReportInterval";
		public const string IncludeFilter = "IncludeFilter";
		public const string ExcludeFilter = "ExcludeFilter";
		public const string UseIncludeFilter = "UseIncludeFilter";
		public const string UseExcludeFilter = "UseExcludeFilter";
		public const string SmtpAuth = "SmtpAuth";
		public const string SmtpPass = "SmtpPass";
		public const string SmtpPort = "SmtpPort";
		public const string SmtpUseSSL = "SmtpUseSSL";
		public const string SmtpUserFrom = "SmtpUserFrom";
		public const string SmtpUserName = "SmtpUserName";
		public const string SmtpServer = "SmtpServer";
		public const string UseSSLImplicit = "UseSSLImplicit";
	}
}
