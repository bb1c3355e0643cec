using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;


namespace Ellavan.Common.Powershell.Properties
{
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[DebuggerNonUserCode]
	internal class Resources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new ResourceManager("Ellavan.Common.Powershell.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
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

		internal static string CertificateNotFoundException => ResourceManager.GetString("CertificateNotFoundException", resourceCulture);

		internal static string CertificateNotGeneratedException => ResourceManager.GetString("CertificateNotGeneratedException", resourceCulture);

		internal static string ExchangeOnlinePowershellCertificateGenerationFailed => ResourceManager.GetString("ExchangeOnlinePowershellCertificateGenerationFailed", resourceCulture);

		internal static string GenerateCertificateYorselfWarningFormat => ResourceManager.GetString("GenerateCertificateYorselfWarningFormat", resourceCulture);

		internal static string MultipleCertificatesFoundException => ResourceManager.GetString("MultipleCertificatesFoundException", resourceCulture);

		internal static string OperationAlreadyRunning => ResourceManager.GetString("OperationAlreadyRunning", resourceCulture);

		internal static string OperationNotRunning => ResourceManager.GetString("OperationNotRunning", resourceCulture);

		internal static string PowerShellCommandExcecutionTimeout => ResourceManager.GetString("PowerShellCommandExcecutionTimeout", resourceCulture);

		internal static string PowerShellCommandExecutionError => ResourceManager.GetString("PowerShellCommandExecutionError", resourceCulture);

		internal static string PowershellConnectionClosed => ResourceManager.GetString("PowershellConnectionClosed", resourceCulture);

		internal static string PowerShellConnectionTimeout => ResourceManager.GetString("PowerShellConnectionTimeout", resourceCulture);

		internal static string PowershellGetModuleException => ResourceManager.GetString("PowershellGetModuleException", resourceCulture);

		internal static string PowershellInstallModuleException => ResourceManager.GetString("PowershellInstallModuleException", resourceCulture);

		internal static string PowershellModuleNotImportedException => ResourceManager.GetString("PowershellModuleNotImportedException", resourceCulture);

		internal static string PowershellModuleUnknownException => ResourceManager.GetString("PowershellModuleUnknownException", resourceCulture);

		internal static string PowershellUpdateModuleException => ResourceManager.GetString("PowershellUpdateModuleException", resourceCulture);

		internal static string UnknownCertificateException => ResourceManager.GetString("UnknownCertificateException", resourceCulture);

		internal static string InvalidPolicyException => ResourceManager.GetString("InvalidPolicyException", resourceCulture);

		internal static string PsDependenciesInstallerForceInstallaion => ResourceManager.GetString("PsDependenciesInstallerForceInstallaion", resourceCulture);

		internal static string PSHostUIPromptDisabledError => ResourceManager.GetString("PSHostUIPromptDisabledError", resourceCulture);

		internal static string PSHostUIPromptDisabledForCredentialError => ResourceManager.GetString("PSHostUIPromptDisabledForCredentialError", resourceCulture);
	}
}
