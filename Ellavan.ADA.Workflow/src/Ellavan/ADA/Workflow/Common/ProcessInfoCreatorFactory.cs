/*
 * Builds process-info creators for a scope item by pairing an AsItemArgumentsBuilder with an
 * AsItemProcessCreator. The default creator passes neither a suffix nor an application path; the
 * initial creator passes the path of ADDataCollector.Workflow.exe in the current directory as the
 * application.
 */
using System.Diagnostics;
using System.IO;
using Ellavan.Common.Services.IO;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Workflow.Common
{
	public static class ProcessInfoCreatorFactory
	{
		public static IProcessInfoCreator GetDefaultProcessInfoCreator(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration)
		{
			return GetProcessInfoCreator(scopeItem, commonConfiguration, null, null);
		}

		public static IProcessInfoCreator GetInitialProcessInfoCreator(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration)
		{
			var collectingData = Path.Combine(FileHelper.GetCurrentDirectory(), "ADDataCollector.Workflow.exe");
			Trace.TraceInformation(Resources.NLT_CREATOR_INIT_COLLECTING_GIVEN + collectingData + Resources.NLT_CREATOR_INIT_COLLECTING_INST);
			return GetProcessInfoCreator(scopeItem, commonConfiguration, null, collectingData);
		}

		/// <summary>
		/// The suffix goes to the argument builder and the application to the process creator;
		/// either may be null.
		/// </summary>
		public static IProcessInfoCreator GetProcessInfoCreator(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration, string suffix, string application)
		{
			var asItemArgumentsBuilder = new AsItemArgumentsBuilder(scopeItem, commonConfiguration, suffix);
			return new AsItemProcessCreator(scopeItem, asItemArgumentsBuilder, application);
		}
	}
}
