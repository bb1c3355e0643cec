using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Common.NationalClouds;

internal sealed class NationalCloudsConfigReader : INationalCloudsConfigurationReader
{
	/// <summary>
	/// Reads or creates the template reference for the instance under a machine-wide lock.
	/// </summary>
	public NationalCloudTemplateReference Read(String configurationFolderPath, Guid cloudInstanceId)
	{
		// Preset to the default. RunSingleInstance logs and swallows lock timeouts and errors, so
		// the caller still gets a usable reference.
		NationalCloudTemplateReference result = NationalCloudTemplateReference.Default(cloudInstanceId);
		SingleInstance.RunSingleInstance(new Action(() =>
			{
				result = ReadOrCreate(configurationFolderPath, cloudInstanceId);
			}), SingleInstance.FormatMutexName(SR.GetString(SR.ApplicationSettingsArchiveLock)));
		return result;
	}

	// inner method is NOT thread-safe
	private NationalCloudTemplateReference ReadOrCreate(string configPath, Guid requestedCloudIdentity)
	{
		NationalCloudTemplateReference defaultTemplatePointer = NationalCloudTemplateReference.Default(requestedCloudIdentity);

		NationalCloudsConfiguration result = CreateDefaultDefinition(defaultTemplatePointer);

		FallbackStore<NationalCloudsConfiguration> settingsStore = new FallbackStore<NationalCloudsConfiguration>();
		string nationalCloudsConfigurationFilePath;
		NationalCloudsConfiguration configurationFile;
		// If the settings file doesnt exist, create it with the default record for the cloud instance id
		if (!settingsStore.TryGet(nationalCloudsConfigurationFilePath = CreateSettingFileFrom(configPath), out configurationFile))
		{
			settingsStore.Set(nationalCloudsConfigurationFilePath, result);
			return defaultTemplatePointer;
		}

		// Everything is normal, try use template from settings file
		NationalCloudTemplateReference templateFromEndpointsFile;
		if (TryLoadExpectedTemplate(configurationFile, requestedCloudIdentity, out templateFromEndpointsFile))
		{
			return templateFromEndpointsFile;
		}

		// If for some reason the template doesnt exist, just add a default template pointer
		configurationFile.TemplateReferences.Add(defaultTemplatePointer);
		// Writing instance configuration file
		settingsStore.Set(nationalCloudsConfigurationFilePath, configurationFile);
		return defaultTemplatePointer;
	}

	private bool TryLoadExpectedTemplate(NationalCloudsConfiguration configurationFile, Guid requestedCloudIdentity, out NationalCloudTemplateReference templatePointer)
	{
		// With duplicate identities, the first matching entry wins.
		templatePointer = configurationFile.TemplateReferences.FirstOrDefault((NationalCloudTemplateReference template) => IsExpectedTemplate(template, requestedCloudIdentity));
		return templatePointer != null;
	}

	private static bool IsExpectedTemplate(NationalCloudTemplateReference template, Guid expectedCloudIdentity)
	{
		return template.Identity.Equals(expectedCloudIdentity);
	}

	private NationalCloudsConfiguration CreateDefaultDefinition(NationalCloudTemplateReference templatePointer)
	{
		return new NationalCloudsConfiguration()
		{
			TemplateReferences = new List<NationalCloudTemplateReference>()
			{
				 templatePointer,
			},
		};
	}

	/// <summary>
	/// Reads serialized configuration from the settings file
	/// </summary>
	/// <param name="configurationFilePath">path to application data folder</param>
	/// <returns></returns>
	private NationalCloudsConfiguration LoadConfigurationFile(String configurationFilePath)
	{
		return LoadXmlSerializedConfiguration(CreateSettingFileFrom(configurationFilePath));
	}

	/// <summary>
	/// Writes settings into a file. Files are overwritten
	/// </summary>
	/// <param name="configurationFilePath">where settings must be saved to</param>
	/// <param name="configurationFile">settings to save</param>
	private void SaveConfigurationFile(String configurationFilePath, NationalCloudsConfiguration configurationFile)
	{
		using (var stream = new StreamWriter(CreateSettingFileFrom(configurationFilePath)))
			XmlSerializeController<NationalCloudsConfiguration>.Save(stream, configurationFile);
	}

	/// <summary>
	/// Receives folder path to application data folder
	/// returns path of the settings file
	/// </summary>
	/// <param name="configurationFilePath">path to application data folder</param>
	/// <returns>path to the settings file</returns>
	private String CreateSettingFileFrom(String configurationFilePath)
	{
		return Path.Combine(configurationFilePath, ResourceStrings.GetString(-1027376605));
	}

	private static bool FileExists(String filePath)
	{
		return File.Exists(filePath);
	}

	/// <summary>
	/// Attempts to read serialized settings from file stream
	/// </summary>
	/// <param name="endpointsFilePath">path to file containing serialized settings on national clouds</param>
	/// <returns>loaded settings or null if the file is empty</returns>
	/// <exception cref="XmlFileConfigurationException">indicates errors in the settings file deserialization process</exception>
	private static NationalCloudsConfiguration LoadXmlSerializedConfiguration(String endpointsFilePath)
	{
		NationalCloudsConfiguration result = null;
		try
		{
			// FileShare.Read lets other readers open the file at the same time but blocks writers.
			using (var stream = new FileStream(endpointsFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				// An empty file yields null rather than a deserialization error.
				result = stream.Length != 0 ? XmlSerializeController<NationalCloudsConfiguration>.Load(stream) : null;
			}
		}
		catch (Exception e)
		{
			// Any failure, including a missing file, is wrapped so callers catch a single
			// exception type.
			throw new XmlFileConfigurationException(String.Format(Messages.GetFileErrorFormat(), endpointsFilePath), e);
		}
		return result;
	}
}
