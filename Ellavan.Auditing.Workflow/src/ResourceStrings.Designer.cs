using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
internal sealed class ResourceStrings
{
	private static ResourceManager resourceMan;

	private static CultureInfo resourceCulture;

	internal static ResourceManager GetResourceManager()
	{
		if (resourceMan == null)
		{
			resourceMan = new ResourceManager("Ellavan.Auditing.Workflow.Resources", typeof(ResourceStrings).Assembly);
		}
		return resourceMan;
	}

	internal static CultureInfo GetCulture()
	{
		return resourceCulture;
	}

	internal static void SetCulture(CultureInfo value)
	{
		resourceCulture = value;
	}

	internal static string ArchiveUploadFailed()
	{
		return GetResourceManager().GetString("error_message_audit_archive_upload", resourceCulture);
	}

	internal static string DataCollectionFailed()
	{
		return GetResourceManager().GetString("error_message_data_collection", resourceCulture);
	}

	internal static string ErrorMessageThree()
	{
		return GetResourceManager().GetString("error_message_file_access_error", resourceCulture);
	}

	internal static string ErrorMessageFour()
	{
		return GetResourceManager().GetString("error_message_rename_access_error", resourceCulture);
	}
}
