/*
 * Loads a NationalCloudEndpoint, preferring a custom template XML file and falling back to
 * ReadTemplate when that file is absent or cannot be read. Endpoints taken from the custom file
 * are marked HasCustomTemplate.
 */
using System;
using System.Diagnostics;
using Ellavan.Common.NationalClouds;

internal sealed class CustomCloudFileReader : XmlFileSettingsReader<NationalCloudEndpoint>
{
	private readonly String templateFilePath;

	public CustomCloudFileReader(String templatePath, String filePath)
		: base(filePath, Messages.GetRootElementName())
	{
		this.templateFilePath = templatePath;
	}

	private String TemplateFilePath
	{
		get
		{
			return templateFilePath;
		}
	}

	public NationalCloudEndpoint LoadEndpoint()
	{
		if (!Exists(TemplateFilePath))
		{
			return ReadTemplate();
		}
		try
		{
			NationalCloudEndpoint value = Read(TemplateFilePath);
			value.HasCustomTemplate = true;
			return value;
		}
		catch (XmlFileConfigurationException ex)
		{
			// Only XmlFileConfigurationException is caught here. A malformed custom file is traced
			// and the fallback template is returned, while other exceptions propagate.
			string error = SR.GetString(SR.FailedReadCustomTemplateFile) + ex.Message;
			Trace.TraceError(error);
			return ReadTemplate();
		}
	}
}
