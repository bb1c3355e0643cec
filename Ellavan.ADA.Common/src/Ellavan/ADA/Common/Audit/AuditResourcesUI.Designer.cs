namespace Ellavan.ADA.Common.Audit
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	public class AuditResourcesUI
	{
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if ((resourceMan == null))
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ellavan.ADA.Common.Audit.AuditResourcesUI", typeof(AuditResourcesUI).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Globalization.CultureInfo Culture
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
				return ResourceManager.GetString("AALAgeLimitWarning", resourceCulture);
			}
		}
		public static string AALCmdletsWarning
		{
			get
			{
				return ResourceManager.GetString("AALCmdletsWarning", resourceCulture);
			}
		}
		
		public static string AALCollectionConflictDetectedMessage
		{
			get
			{
				return ResourceManager.GetString("AALCollectionConflictDetectedMessage", resourceCulture);
			}
		}
		public static string AALExcludedCmdletsWarning
		{
			get
			{
				return ResourceManager.GetString("AALExcludedCmdletsWarning", resourceCulture);
			}
		}
		public static string AALLogEnabledWarning
		{
			get
			{
				return ResourceManager.GetString("AALLogEnabledWarning", resourceCulture);
			}
		}
		public static string AALLogLevelWarning
		{
			get
			{
				return ResourceManager.GetString("AALLogLevelWarning", resourceCulture);
			}
		}
		public static string AALLogParametersWarning
		{
			get
			{
				return ResourceManager.GetString("AALLogParametersWarning", resourceCulture);
			}
		}
		public static string AutoAuditAALConflictDetectedMessage
		{
			get
			{
				return ResourceManager.GetString("AutoAuditAALConflictDetectedMessage", resourceCulture);
			}
		}
	}
}
