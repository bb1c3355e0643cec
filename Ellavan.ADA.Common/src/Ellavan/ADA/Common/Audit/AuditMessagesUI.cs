using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Ellavan.ADA.Common.Audit
{
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[DebuggerNonUserCode]
	public class AuditMessagesUI
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new ResourceManager(ResourceStrings.GetString(-1403044118), typeof(AuditMessagesUI).Assembly);
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		public static string AALAgeLimitWarning
		{
			get
			{
				return ResourceManager.GetString(ResourceStrings.GetString(-1403044127), resourceCulture);
			}
		}

		public static string AALCmdletsWarning
		{
			get
			{
				return ResourceManager.GetString(ResourceStrings.GetString(-1403044218), resourceCulture);
			}
		}

		public static string AALCollectionConflictDetectedMessage
		{
			get
			{
				return ResourceManager.GetString(ResourceStrings.GetString(-1403044178), resourceCulture);
			}
		}

		public static string AALExcludedCmdletsWarning
		{
			get
			{
				return ResourceManager.GetString(ResourceStrings.GetString(-1403044283), resourceCulture);
			}
		}

		public static string AALLogEnabledWarning
		{
			get
			{
				return ResourceManager.GetString(ResourceStrings.GetString(-1403044251), resourceCulture);
			}
		}

		public static string AALLogLevelWarning
		{
			get
			{
				return ResourceManager.GetString(ResourceStrings.GetString(-1403044344), resourceCulture);
			}
		}

		public static string AALLogParametersWarning
		{
			get
			{
				return ResourceManager.GetString(ResourceStrings.GetString(-1403044335), resourceCulture);
			}
		}

		public static string AuditWizardAALAgeLimitWarning
		{
			get
			{
				return ResourceManager.GetString(ResourceStrings.GetString(-1403044301), resourceCulture);
			}
		}

		public static string AuditWizardAALCmdletsWarning
		{
			get
			{
				return ResourceManager.GetString(ResourceStrings.GetString(-1403043857), resourceCulture);
			}
		}

		public static string AuditWizardAALExcludedCmdletsWarning
		{
			get
			{
				return ResourceManager.GetString(ResourceStrings.GetString(-1403043958), resourceCulture);
			}
		}

		public static string AuditWizardAALLogEnabledWarning
		{
			get
			{
				return ResourceManager.GetString(ResourceStrings.GetString(-1403043935), resourceCulture);
			}
		}

		public static string AuditWizardAALLogLevelWarning
		{
			get
			{
				return ResourceManager.GetString(ResourceStrings.GetString(-1403044005), resourceCulture);
			}
		}

		public static string AuditWizardAALLogParametersWarning
		{
			get
			{
				return ResourceManager.GetString(ResourceStrings.GetString(-1403043977), resourceCulture);
			}
		}

		public static string AutoAuditAALConflictDetectedMessage
		{
			get
			{
				return ResourceManager.GetString(ResourceStrings.GetString(-1403044052), resourceCulture);
			}
		}
	}
}
