/*
 * Produces the SchemeMappings for one kind of object scheme; subclasses supply the file name,
 * display name, generated scheme and default value map. LoadScheme reads the saved scheme from the
 * destination folder. If the file is missing, it writes the generated scheme there and returns the
 * defaults. If the file cannot be loaded or fails a consistency check, it returns the defaults
 * without rewriting the file. BuildScheme and LoadDefaultScheme both go through ExtractProperties,
 * which keeps only in-object properties.
 */
using System.Collections.Generic;
using System.IO;
using Ellavan.ADA.SitServiceWorkflow;
using Ellavan.Auditing.Services;

abstract class SchemeLoader
{
	private readonly string _destinationFolder;
	private readonly ISettingsStorage<ObjectScheme> _objectSchemeStorage;

	protected abstract string GetSchemeFileName();
	protected abstract string GetSchemeName();

	protected abstract ObjectScheme GetObjectScheme();

	protected abstract Dictionary<string, string> GetDefaultValues();

	protected SchemeLoader(string destinationFolder)
	{
		_destinationFolder = destinationFolder;

		// The constructor calls abstract members, so subclass overrides run before the subclass
		// constructor body and must not rely on fields set there.
		var schemeFileName = GetSchemeFileName() + Constants.BackupFileExtension;
		_objectSchemeStorage = new SynchronizedSettingsFileStorage<ObjectScheme>(new SettingsFileStorage<ObjectScheme>(), schemeFileName);
	}

	public SchemeMappings LoadScheme()
	{
		var schemeFilePath = Path.Combine(_destinationFolder, GetSchemeFileName());

		if (!File.Exists(schemeFilePath))
		{
			System.Diagnostics.Trace.TraceInformation(@"Path ""{0}"" not exists, generating default {1} scheme", schemeFilePath, GetSchemeName());
			// Only this branch writes the scheme file, so the next load finds a file to read.
			SaveSnapshotScheme(GetObjectScheme());
			return LoadDefaultScheme();
		}

		ObjectScheme objectScheme;
		if (!_objectSchemeStorage.TryLoad(schemeFilePath, out objectScheme))
		{
			System.Diagnostics.Trace.TraceWarning(@"Failed to load snapshot scheme {0}, loading default generated", GetSchemeName(), schemeFilePath, GetSchemeName());
			return LoadDefaultScheme();
		}

		if (!ObjectSchemeServices.CheckPropertiesConsistency(objectScheme.Properties))
		{
			System.Diagnostics.Trace.TraceWarning(@"{0} scheme is corrupted, loading default generated", GetSchemeName());
			return LoadDefaultScheme();
		}

		return BuildScheme(objectScheme);
	}

	public SchemeMappings BuildScheme(ObjectScheme objectScheme)
	{
		var objectSchemeConfiguration = ExtractProperties(objectScheme);
		var defaultDetailsProperties = GetDefaultValues();
		var propertyNameToTypes = defaultDetailsProperties;
		var propertyNames = new List<string>(propertyNameToTypes.Keys);
		// The names checked are the default value keys followed by the extracted in-object names;
		// defaults {A, B} with scheme property C give [A, B, C], which are checked together and
		// then against the scheme's indexes.
		propertyNames.AddRange(objectSchemeConfiguration.GetExtendedMap().Keys);

		if (!ObjectSchemeServices.CheckPropertiesConsistency(propertyNames))
		{
			System.Diagnostics.Trace.TraceWarning(@"{0} scheme is corrupted, loading default generated", GetSchemeName());
			return LoadDefaultScheme();
		}
		if (!ObjectSchemeServices.CheckIndexesConsistency(propertyNames, objectScheme.Indexes))
		{
			System.Diagnostics.Trace.TraceWarning(@"{0} scheme indexes inconsistency detected, loading default generated");
			return LoadDefaultScheme();
		}

		return new SchemeMappings(objectScheme.Indexes, defaultDetailsProperties, objectSchemeConfiguration.GetExtendedMap());
	}

	protected SchemeMappings LoadDefaultScheme()
	{
		var defaultScheme = ExtractProperties(GetObjectScheme());
		var detailsPropertyNameToTypes = GetDefaultValues();
		var definitionPropertyNameToTypes = defaultScheme.GetExtendedMap();

		return new SchemeMappings(defaultScheme.GetIndexes(), detailsPropertyNameToTypes, definitionPropertyNameToTypes);
	}

	void SaveSnapshotScheme(ObjectScheme objectScheme)
	{
		var schemeFilePath = System.IO.Path.Combine(_destinationFolder, GetSchemeFileName());
		_objectSchemeStorage.Save(schemeFilePath, objectScheme);
	}

	public SchemeMappings ExtractProperties(ObjectScheme objectScheme)
	{
		var definitionPropertyNameToTypes = new Dictionary<string, string>();
		foreach (var propertyDescription in objectScheme.Properties)
		{
			if (propertyDescription.SchemeType != SchemeType.InObject)
				continue;

			// A property with a null or empty ValueType is typed as Constants.StringType, and
			// Dictionary.Add throws if two in-object properties share a name.
			var propertyType = string.IsNullOrEmpty(propertyDescription.ValueType) ? Constants.StringType : propertyDescription.ValueType;
			definitionPropertyNameToTypes.Add(propertyDescription.Name, propertyType);
		}

		// The details map is left empty here; BuildScheme and LoadDefaultScheme pass the default
		// values as details themselves.
		return new SchemeMappings(objectScheme.Indexes, new Dictionary<string, string>(), definitionPropertyNameToTypes);
	}
}
