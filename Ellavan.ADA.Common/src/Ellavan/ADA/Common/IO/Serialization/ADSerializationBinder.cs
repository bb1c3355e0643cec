/*
 * Maps type names read from serialized binary data onto types that can be loaded now, and stores
 * objects in files with BinaryFormatter. ADCRDeserializationBinder builds a table of old-to-new
 * type names and a table of candidate assembly lists on first use, then resolves each requested
 * type against them. AssemblyDeserializationBinder redirects to the executing assembly by a name
 * match, and DumpVersionBinder rejects every type with an exception. The storage classes take an
 * optional binder for reading. SerializableStorage appends records one after another and hands
 * reading to a reader object, LegacySerializableStorage adds a converter to that reader, and
 * SerializableObjectStorage keeps one object per file. Both Save methods write with a fresh
 * formatter that has no binder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Ellavan.ADA.Common.IO.Serialization
{
	/// <summary>
	/// Custom deserialization binder from auditing types to new types
	/// </summary>
	public class ADCRDeserializationBinder : SerializationBinder
	{
		/// <summary>
		/// Maps a full old type name to its current full type name, and several old names can map
		/// to one new name. It is built on first use together with the assembly table, so null here
		/// means neither table exists yet.
		/// </summary>
		private Dictionary<string, string> _notificationTypeMapping;
		/// <summary>
		/// Maps a group key to the assembly full names tried, in order, for a remapped type. Each
		/// list starts with the executing assembly, then adds matching referenced assemblies, then
		/// assemblies loaded from files beside it. GetAssemblyOptions hands these lists out by
		/// reference.
		/// </summary>
		private Dictionary<string, List<string>> _notificationAssemblyMapping;

		/// <summary>
		/// Takes one of two routes. Names containing '+' are rewritten in place and resolved once.
		/// Other names are mapped through the type table and tried against each candidate assembly,
		/// with the executing assembly as the last resort. When nothing resolves, null is returned
		/// as is.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			string assembly = null;
			Type type = null;

			if (typeName.Contains("+") == true)
			{
				// The return value is ignored, so when no rewrite applies, typeName and
				// assemblyName keep their incoming text and are resolved unchanged.
				UpdateTypeNamesFromAssembly(ref assemblyName, ref typeName);
				type = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
			}
			else
			{
				// For an unrecognised assembly this is a one-item list holding the incoming name.
				// For a recognised one it is the shared list from the assembly table.
				List<String> assemblyNames = GetAssemblyOptions(assemblyName);
				// This holds a type name: the mapped new name, or typeName itself when no mapping
				// exists.
				assembly = GetTypeOption(typeName);

				// The first assembly that yields a type wins, so list order decides between
				// assemblies that define the same name.
				foreach (string aName in assemblyNames)
				{
					type = Type.GetType(String.Format("{0}, {1}", assembly, aName));

					if (type != null)
					{
						break;
					}
				}
				// This fallback covers a name that resolves in no candidate, for example an
				// unmapped type whose own assembly can't be loaded by that name.
				if (type == null)
				{
					AssemblyName thisAssebly = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
					// Formatting an AssemblyName gives its full name, so the type is looked up in
					// the executing assembly.
					type = Type.GetType(string.Format("{0}, {1}", assembly, thisAssebly));
				}
			}
			return type;
		}

		/// <summary>
		/// Rewrites type and assembly names for a type string containing '+'. Trace for typeName
		/// "A+X.Y, Z": the text before the first comma is "A+X.Y" and the text after its last '+'
		/// is "X.Y", which splits at the first dot into nameSpace "X" and type "Y".
		/// UpdateTypeNamesFromTypes then gets "Y" as its assembly argument and "X" as its type
		/// argument. If it succeeds, "X.Y" in typeName is replaced by the two returned values
		/// joined with a dot.
		/// </summary>
		private bool UpdateTypeNamesFromAssembly(ref string assemblyName, ref string typeName)
		{
			int separatorIndex = -1;
			bool success = false;

			string assembly = typeName;

			separatorIndex = typeName.IndexOf(",");
			// The test "<= 0" also rejects a separator at index 0, which leaves nothing before it.
			// Each such early exit returns false with both names untouched.
			if (separatorIndex <= 0)
			{
				return (success);
			}
			assembly = typeName.Substring(0, separatorIndex);

			separatorIndex = assembly.LastIndexOf("+");
			if (separatorIndex <= 0)
			{
				return (success);
			}
			assembly = assembly.Substring(separatorIndex + 1);

			string fullNamePath = assembly;

			separatorIndex = assembly.IndexOf(".");
			if (separatorIndex <= 0)
			{
				return (success);
			}
			string nameSpace = assembly.Substring(0, separatorIndex);
			string type = assembly.Substring(separatorIndex + 1);

			success = false;
			if (UpdateTypeNamesFromTypes(ref type, ref nameSpace) == true)
			{
				// Replace swaps every occurrence of this text in typeName, not only the one found
				// after the '+'.
				typeName = typeName.Replace(fullNamePath, nameSpace + "." + type);
				success = true;
			}

			// In the second phase, the text before the first '+' is itself looked up as an old
			// type name and replaced when it maps and resolves in a candidate assembly. This call
			// may also change assemblyName through its ref argument.
			if (success == true)
			{
				assembly = typeName;
				separatorIndex = assembly.IndexOf("+");
				if (separatorIndex <= 0)
				{
					return (success);
				}
				nameSpace = assembly.Substring(0, separatorIndex);
				assembly = nameSpace;
				if (UpdateTypeNamesFromTypes(ref assemblyName, ref assembly) == true)
				{
					typeName = typeName.Replace(nameSpace, assembly);
				}
			}

			return (success);
		}

		/// <summary>
		/// Maps fromType through the type table, then picks an assembly group by a case-insensitive
		/// substring match on fromAssembly. It succeeds only if the mapped name resolves in one of
		/// that group's assemblies, and that assembly is then written back to fromAssembly.
		/// fromType is overwritten as soon as the mapping hits, even when no assembly matches
		/// later, so callers use it only on a true result.
		/// </summary>
		private bool UpdateTypeNamesFromTypes(ref string fromAssembly, ref string fromType)
		{
			if (_notificationTypeMapping == null)
			{
				InitializeMappingDefinitions();
			}

			bool success = true;
			if (_notificationTypeMapping.ContainsKey(fromType))
			{
				fromType = _notificationTypeMapping[fromType];
			}

			else
			{
				success = false;
			}

			if (success)
			{
				List<String> assemblyNames = new List<string>();
				// This is the same group selection as GetAssemblyOptions. Branch order matters
				// only if a name contains more than one of these substrings.
				if (fromAssembly.ToLower().Contains("ellavan.auditing.adminlog"))
				{
					assemblyNames = _notificationAssemblyMapping["Ellavan.ADA.AuditConfiguration.9.0"];
				}
				else if (fromAssembly.ToLower().Contains("ellavan.adcmdletparser"))
				{
					assemblyNames = _notificationAssemblyMapping["Ellavan.ADA.ActiveDirectory.DataCollector.9.0"];
				}

				else if (fromAssembly.ToLower().Contains("ellavan.auditing.adserverlogon"))
				{
					assemblyNames = _notificationAssemblyMapping["Ellavan.ADA.ActivityAuditing.9.0"];
				}
				else if (fromAssembly.ToLower().Contains("ellavan.auditing.dcmbase"))
				{
					assemblyNames = _notificationAssemblyMapping["Ellavan.ADA.Common"];
				}
				else
				{
					// assemblyNames stays an empty list here, so the loop below is skipped and
					// false stands.
					success = false;
				}

				foreach (string assembly in assemblyNames)
				{
					if (Type.GetType(String.Format("{0}, {1}", fromType, assembly)) != null)
					{
						fromAssembly = assembly;
						success = true;
						break;
					}
					else
					{
						// Resetting on each miss means a walk that ends without a hit returns
						// false.
						success = false;
					}
				}
			}

			return (success);
		}

		/// <summary>
		/// Unknown names pass through unchanged, so types that were never renamed still resolve.
		/// </summary>
		private string GetTypeOption(string typeName)
		{
			string type = typeName;
			if (_notificationTypeMapping == null)
			{
				InitializeMappingDefinitions();
			}
			if (_notificationTypeMapping.ContainsKey(typeName))
			{
				type = _notificationTypeMapping[typeName];
			}
			return type;
		}

		private List<String> GetAssemblyOptions(string assemblyName)
		{
			List<String> assemblies = new List<string> { assemblyName };
			// The two tables are built together, so checking one of them is enough.
			if (_notificationTypeMapping == null)
			{
				InitializeMappingDefinitions();
			}
			if (assemblyName.ToLower().Contains("ellavan.auditing.adminlog"))
			{
				assemblies = _notificationAssemblyMapping["Ellavan.ADA.AuditConfiguration.9.0"];
			}
			else if (assemblyName.ToLower().Contains("ellavan.adcmdletparser"))
			{
				assemblies = _notificationAssemblyMapping["Ellavan.ADA.ActiveDirectory.DataCollector.9.0"];
			}
			else if (assemblyName.ToLower().Contains("ellavan.auditing.adserverlogon"))
			{
				assemblies = _notificationAssemblyMapping["Ellavan.ADA.ActivityAuditing.9.0"];
			}
			else if (assemblyName.ToLower().Contains("ellavan.auditing.dcmbase"))
			{
				assemblies = _notificationAssemblyMapping["Ellavan.ADA.Common"];
			}
			return assemblies;
		}

		/// <summary>
		/// Fills both tables. Dictionary.Add throws on a duplicate key, so each old name may appear
		/// only once, and calling this again replaces both tables with fresh ones.
		/// </summary>
		private void InitializeMappingDefinitions()
		{
			{
				_notificationTypeMapping = new Dictionary<string, string>();
				_notificationAssemblyMapping = new Dictionary<string, List<string>>();

				// Keys are old namespace-qualified names exactly as written to the stream, and
				// lookups are case-sensitive.
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.Notification.ADObject", "Ellavan.ADA.AuditDataModel.Notification.ADObject");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.ADChangeNotification.ADObject", "Ellavan.ADA.AuditDataModel.Notification.ADObject");

				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.Notification.ADDomain", "Ellavan.ADA.AuditDataModel.Notification.ADDomain");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.ADChangeNotification.ADDomain", "Ellavan.ADA.AuditDataModel.Notification.ADDomain");

				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.Notification.ADGroup", "Ellavan.ADA.AuditDataModel.Notification.ADGroup");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.ADChangeNotification.ADGroup", "Ellavan.ADA.AuditDataModel.Notification.ADGroup");

				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.Notification.ADOrganizationalUnit", "Ellavan.ADA.AuditDataModel.Notification.ADOrganizationalUnit");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.ADChangeNotification.ADOrganizationalUnit", "Ellavan.ADA.AuditDataModel.Notification.ADOrganizationalUnit");

				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.Notification.ADSite", "Ellavan.ADA.AuditDataModel.Notification.ADSite");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.ADChangeNotification.ADSite", "Ellavan.ADA.AuditDataModel.Notification.ADSite");

				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.Notification.ADPartialOU", "Ellavan.ADA.AuditDataModel.Notification.ADPartialOU");

				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.Notification.ADDCTarget", "Ellavan.ADA.AuditDataModel.Notification.ADDCTarget");

				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.Notification.ADChangeInformation", "Ellavan.ADA.AuditDataModel.Notification.ADChangeInformation");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.ADChangeNotification.ADChangeInformation", "Ellavan.ADA.AuditDataModel.Notification.ADChangeInformation");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.ADChangeInformation", "Ellavan.ADA.AuditDataModel.Notification.ADChangeInformation");

				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.Notification.ADPathInformation", "Ellavan.ADA.AuditDataModel.Notification.ADPathInformation");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.ADChangeNotification.ADPathInformation", "Ellavan.ADA.AuditDataModel.Notification.ADPathInformation");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.ADPathInformation", "Ellavan.ADA.AuditDataModel.Notification.ADPathInformation");

				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.Notification.ADAuditInformation", "Ellavan.ADA.AuditDataModel.Notification.ADAuditInformation");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.ADChangeNotification.ADAuditInformation", "Ellavan.ADA.AuditDataModel.Notification.ADAuditInformation");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.ADAuditInformation", "Ellavan.ADA.AuditDataModel.Notification.ADAuditInformation");

				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.Notification.ADGroupChanges", "Ellavan.ADA.AuditDataModel.Notification.ADGroupChanges");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.ADChangeNotification.ADGroupChanges", "Ellavan.ADA.AuditDataModel.Notification.ADGroupChanges");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.ADGroupChanges", "Ellavan.ADA.AuditDataModel.Notification.ADGroupChanges");

				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.Notification.ADUserNotification", "Ellavan.ADA.AuditDataModel.Notification.ADUserNotification");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.ADChangeNotification.ADUserNotification", "Ellavan.ADA.AuditDataModel.Notification.ADUserNotification");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.ADUserNotification", "Ellavan.ADA.AuditDataModel.Notification.ADUserNotification");

				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.Notification.ADVersionInformation", "Ellavan.ADA.AuditDataModel.Notification.ADVersionInformation");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.ADChangeNotification.ADVersionInformation", "Ellavan.ADA.AuditDataModel.Notification.ADVersionInformation");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.ADVersionInformation", "Ellavan.ADA.AuditDataModel.Notification.ADVersionInformation");

				_notificationTypeMapping.Add("Ellavan.Auditing.OneNetworkConfigurationServerService.WebServiceServerInfo", "Ellavan.ADA.AuditCore.ConfigurationServerService.WebServiceServerInfo");
				_notificationTypeMapping.Add("Ellavan.Auditing.OneNetworkADConfigurationSettings.WebServiceServerInfo", "Ellavan.ADA.AuditCore.ConfigurationServerService.WebServiceServerInfo");
				_notificationTypeMapping.Add("Ellavan.Auditing.Configuration.WebServiceServerInfo", "Ellavan.ADA.AuditCore.ConfigurationServerService.WebServiceServerInfo");

				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.Notification.AdMinLogEntry", "Ellavan.ADA.AuditDataModel.Notification.ADAdminLogEntry");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.ADChangeNotification.AdMinLogEntry", "Ellavan.ADA.AuditDataModel.Notification.ADAdminLogEntry");

				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.AdMinLogEntry", "Ellavan.ADA.AuditDataModel.AdminLogService.ADAdminLogEntry");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdminLogService.AdMinLogEntry", "Ellavan.ADA.AuditDataModel.AdminLogService.ADAdminLogEntry");

				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdMinLogService.AdMinLogType", "Ellavan.ADA.AuditDataModel.AdminLogService.ADAdminLogType");
				_notificationTypeMapping.Add("Ellavan.Auditing.Logging.AdminLogService.AdMinLogType", "Ellavan.ADA.AuditDataModel.AdminLogService.ADAdminLogType");

				//ADCR
				_notificationTypeMapping.Add("Ellavan.Auditing.OneNetworkConfigurationServerService.ConfigServer", "Ellavan.ADA.AuditCore.ConfigurationServerService.ConfigServer");
				_notificationTypeMapping.Add("Ellavan.Auditing.OneNetworkADConfigurationSettings.ConfigServer", "Ellavan.ADA.AuditCore.ConfigurationServerService.ConfigServer");

				_notificationTypeMapping.Add("Ellavan.Auditing.OneNetworkStorageConfiguration.AuditStorageSettings", "Ellavan.ADA.AuditCore.ConfigurationServerService.AuditStorageSettings");
				_notificationTypeMapping.Add("Ellavan.Auditing.OneNetworkADStorageConfiguration.AuditStorageSettings", "Ellavan.ADA.AuditCore.ConfigurationServerService.AuditStorageSettings");

				_notificationTypeMapping.Add("Ellavan.Auditing.OneNetworkStorageConfiguration.AuditArchiveStorageSettings", "Ellavan.ADA.AuditCore.ConfigurationServerService.AuditArchiveStorageSettings");
				_notificationTypeMapping.Add("Ellavan.Auditing.OneNetworkADStorageConfiguration.AuditArchiveStorageSettings", "Ellavan.ADA.AuditCore.ConfigurationServerService.AuditArchiveStorageSettings");

				_notificationTypeMapping.Add("Ellavan.Auditing.OneNetworkStorageConfiguration.ADObjectSearchSettings", "Ellavan.ADA.AuditCore.ConfigurationServerService.ADObjectSearchSettings");
				_notificationTypeMapping.Add("Ellavan.Auditing.OneNetworkADStorageConfiguration.ADObjectSearchSettings", "Ellavan.ADA.AuditCore.ConfigurationServerService.ADObjectSearchSettings");

				_notificationTypeMapping.Add("Ellavan.Auditing.OneNetworkConfigurationServerService.ConfigurationFileSettings", "Ellavan.ADA.AuditCore.ConfigurationServerService.ConfigurationFileSettings");

				//ADCO
				_notificationTypeMapping.Add("Ellavan.Auditing.OneNetworkAdministrationChangeServices.AdministrationChangeInfo", "Ellavan.Auditing.AdministrationNotification");
				_notificationTypeMapping.Add("Ellavan.Auditing.OneNetworkADAdministrationChangeServices.AdministrationChangeInfo", "Ellavan.ADA.Common.AdministrationProcessor.AdministrationNotification");

				//ADCD
				_notificationTypeMapping.Add("Ellavan.Auditing.OneNetworkADAuditCommonServices.ADAccessResult", "Ellavan.Auditing.ActiveDirectory.OpResult");
				_notificationTypeMapping.Add("Ellavan.Auditing.OneNetworkADAuditCommonServices.ADChangeInfo", "Ellavan.Auditing.AD.ADChangeResult");
				_notificationTypeMapping.Add("Ellavan.Auditing.OneNetworkADAuditCommonServices.ADConflicts", "Ellavan.Auditing.ActiveDirectory.ADConflicts");
				_notificationTypeMapping.Add("Ellavan.Auditing.OneNetworkADAuditCommonServices.ADObjectProperty", "Ellavan.Auditing.AD.ADObjectPropertyEntity");
				_notificationTypeMapping.Add("Ellavan.Auditing.OneNetworkADAuditCommonServices.ADObjectAudit", "Ellavan.Auditing.AD.ADObject");

				// Each group starts with the executing assembly, so it is tried first for every
				// mapped type.
				_notificationAssemblyMapping.Add("Ellavan.ADA.ActivityAuditing.9.0", new List<string> { Assembly.GetExecutingAssembly().FullName });
				_notificationAssemblyMapping.Add("Ellavan.ADA.AuditConfiguration.9.0", new List<string> { Assembly.GetExecutingAssembly().FullName });
				_notificationAssemblyMapping.Add("Ellavan.ADA.ActiveDirectory.DataCollector.9.0", new List<string> { Assembly.GetExecutingAssembly().FullName });
				_notificationAssemblyMapping.Add("Ellavan.ADA.Common", new List<string> { Assembly.GetExecutingAssembly().FullName });

				// Referenced assemblies are matched on their lowercased full name. A match is
				// added to three groups, and the ActivityAuditing group keeps only the executing
				// assembly.
				foreach (AssemblyName asm in Assembly.GetExecutingAssembly().GetReferencedAssemblies())
				{
					if (asm.FullName.ToLower().Contains("ellavan.auditing.services"))
					{
						_notificationAssemblyMapping["Ellavan.ADA.AuditConfiguration.9.0"].Add(asm.FullName);
						_notificationAssemblyMapping["Ellavan.ADA.ActiveDirectory.DataCollector.9.0"].Add(asm.FullName);
						_notificationAssemblyMapping["Ellavan.ADA.Common"].Add(asm.FullName);
					}
					else if (asm.FullName.ToLower().Contains("ellavan.auditing.servicesnetcore.30"))
					{
						_notificationAssemblyMapping["Ellavan.ADA.Common"].Add(asm.FullName);
					}
				}

				//ADC GUI
				{
					// Optional DLLs beside the executing assembly are loaded from disk when
					// present, and their full names are appended to groups. When a file is absent
					// nothing is added and the build goes on.
					string adcgLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DataCollector.Core.dll");
					if (File.Exists(adcgLocation) == true)
					{
						Assembly adcgAssembly = Assembly.LoadFile(adcgLocation);
						_notificationAssemblyMapping["Ellavan.ADA.AuditConfiguration.9.0"].Add(adcgAssembly.FullName);
						_notificationAssemblyMapping["Ellavan.ADA.ActiveDirectory.DataCollector.9.0"].Add(adcgAssembly.FullName);
						_notificationAssemblyMapping["Ellavan.ADA.Common"].Add(adcgAssembly.FullName);
					}
					{
						string adaLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ActivityAuditingConfiguration.dll");
						if (File.Exists(adaLocation) == true)
						{
							// Only the Common group gets this assembly.
							Assembly adaAssembly = Assembly.LoadFile(adaLocation);
							_notificationAssemblyMapping["Ellavan.ADA.Common"].Add(adaAssembly.FullName);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Specialized deserialization binder for known assemblies
	/// </summary>
	public class AssemblyDeserializationBinder : SerializationBinder
	{
		/// <summary>
		/// Resolves in the executing assembly when the incoming simple name contains the executing
		/// assembly's simple name. For example, incoming "Foo.Bar" with executing "Foo" resolves in
		/// "Foo". Otherwise the incoming full name is used as is.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = null;
			AssemblyName fromAssebly = new AssemblyName(assemblyName);
			AssemblyName toAssebly = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
			if (fromAssebly.Name.Contains(toAssebly.Name))
			{
				type = Type.GetType(String.Format("{0}, {1}", typeName, toAssebly.FullName));
			}
			else
			{
				type = Type.GetType(String.Format("{0}, {1}", typeName, fromAssebly.FullName));
			}

			//Be carefully Notification - uppercase
			if (typeName.Contains("Notification.ADObject"))
			{
				//Notification - lowercase
				type = Type.GetType(typeName.Replace("Notification.ADObject", "notification.ADObject"));
			}
			// When typeName contained "Notification.ADObject", the result above was discarded for
			// the rewritten name. A name without an assembly part makes Type.GetType search only
			// the calling assembly and mscorlib, so that lookup can give null.
			return type;
		}
	}

	/// <summary>
	/// Dump is written with types used in old versions. Throws exceptions that represent problem
	/// </summary>
	public class DumpVersionBinder : SerializationBinder
	{
		/// <summary>
		/// Never returns, because every call throws. It throws LegacyDumpException when the type
		/// name contains the "Ellavan.ADA.AuditConfiguration." prefix in any casing, and
		/// UnsupportedTypeException otherwise. Deserializing with this binder therefore turns the
		/// first type met into an exception that tells which kind of dump was read.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			string typeString = typeName; // To avoid ReSharper warning

			if (typeString.IndexOf("Ellavan.ADA.AuditConfiguration.", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				throw new LegacyDumpException();
			}
			throw new UnsupportedTypeException();
		}
	}

	/// <summary>
	/// Converter from legacy type to current version
	/// </summary>
	public class LegacyDumpBinarySerializer<T> : Ellavan.Common.Services.IO.ISerializer<T>
	{
		/// <summary>
		/// One formatter is kept per instance and bound to ADCRDeserializationBinder, so reads map
		/// old type names while writes keep the objects' own type names.
		/// </summary>
		private readonly System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter;

		public LegacyDumpBinarySerializer()
		{
			formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			formatter.Binder = new ADCRDeserializationBinder();
		}

		public void Serialize(Stream stream, T obj)
		{
			formatter.Serialize(stream, obj);
		}

		public T Deserialize(Stream stream)
		{
			// The cast throws InvalidCastException when the root object isn't a T.
			return (T)formatter.Deserialize(stream);
		}
	}

	/// <summary>
	/// Specialized serializable storage with legacy dump version support
	/// </summary>
	public class LegacySerializableStorage<T, L> : SerializableStorage<T> where T : class where L : class
	{
		/// <summary>
		/// This is passed on to each LegacyStorageReader that Load creates.
		/// </summary>
		private ILegacyTypeConverter<T, L> legacyTypeConvester;

		public LegacySerializableStorage(SerializationBinder binder, string fileName, ILegacyTypeConverter<T, L> converter) : base(binder, fileName)
		{
			legacyTypeConvester = converter;
		}

		/// <summary>
		/// A missing file, or an exception while creating the reader, gives an empty list rather
		/// than an error, and both cases are only traced.
		/// </summary>
		public override IEnumerable<T> Load()
		{
			try
			{
				if (File.Exists(fileName))
				{
					return new LegacyStorageReader<T, L>(this.binder, fileName, legacyTypeConvester);
				}
				else
				{
					Trace.TraceInformation("ConfigurationManager - file with name {0} would be considered as not found", fileName);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceInformation("ConfigurationManager - file with name {0} have thrown a exception - we will handle this situation as missed file. Exception {1}", fileName, ex.ToString());
			}
			return new List<T>();
		}
	}

	/// <summary>
	/// Plain binary serialization of single objects (not collections)
	/// </summary>
	public class SerializableObjectStorage<T> : ObjectStorage<T>
	{
		/// <summary>
		/// Optional, and applied on Load only: Save writes without it.
		/// </summary>
		SerializationBinder binder;
		string fileName;

		public SerializableObjectStorage(SerializationBinder binder, string fileName)
		{
			this.binder = binder;
			this.fileName = fileName;
		}

		public SerializableObjectStorage(string fileName)
			: this(null, fileName)
		{
		}

		/// <summary>
		/// FileMode.Create truncates an existing file, so the file holds just the last saved
		/// object.
		/// </summary>
		public void Save(T obj)
		{
			var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			using (FileStream writer = new FileStream(this.fileName, FileMode.Create))
			{
				formatter.Serialize(writer, obj);
			}
		}

		/// <summary>
		/// A missing file gives default(T), which is null for reference types. Deserialization
		/// errors are not caught and reach the caller.
		/// </summary>
		public T Load()
		{
			if (File.Exists(fileName) == false)
			{
				return default(T);
			}

			object deserializedObj = null;
			// The stream comes from FileCompressionServices.InitializeStream and is disposed after
			// the single read.
			using (Stream readAuditStorage = FileCompressionServices.InitializeStream(this.fileName))
			{
				var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				if (binder != null)
				{
					formatter.Binder = binder;
				}
				deserializedObj = (T)formatter.Deserialize(readAuditStorage);
			}
			return (T)deserializedObj;
		}
	}

	/// <summary>
	/// Serializable storage with ability to read sequentially it's content
	/// </summary>
	public class SerializableStorageReader<T> : StorageReaderBase<T>, IDisposable
	{
		/// <summary>
		/// Every Read uses this formatter, so the binder set in the constructor applies to all
		/// records.
		/// </summary>
		private System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
		private FileStream stream;

		/// <summary>
		/// The reader takes ownership of the stream, and Dispose closes it.
		/// </summary>
		public SerializableStorageReader(FileStream stream, System.Runtime.Serialization.SerializationBinder binder = null)
		{
			this.stream = stream;
			if (binder != null)
			{
				formatter.Binder = binder;
			}
		}

		static private FileStream InitializeStream(string fileName)
		{
			return new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite);
		}

		/// <summary>
		/// Returns deserialized instance of record, or default value at the end of storage.
		/// </summary>
		public T Read()
		{
			// Each call reads the next record from the current position. Records are expected back
			// to back, the way SerializableStorage.Save appends them.
			T record = default(T);
			if (this.EndOfStorage == false)
			{
				record = (T)formatter.Deserialize(stream);
			}
			return record;
		}

		/// <summary>
		/// Setting this moves the next Read to a byte offset, such as one reported by
		/// SerializableStorage.PositionChanged. That offset is the end of one record and so the
		/// start of the next.
		/// </summary>
		public long Position
		{
			get { return this.stream.Position; }
			set { this.stream.Position = value; }
		}


		public bool EndOfStorage
		{
			// With Length 100 this is true from Position 99 on. With Length 0 it is true at
			// Position 0, so an empty file reads as already ended.
			get { return (this.stream.Position >= this.stream.Length - 1); }
		}

		public void Dispose()
		{
			// This check covers a reader built with a null stream.
			if (this.stream != null)
			{
				this.stream.Dispose();
			}
		}
	}

	/// <summary>
	/// Serializes list of objects save each next item to the end of stream
	/// Provides ICollectionStorage interface for correct integration
	/// </summary>
	public class SerializableStorage<T> : Ellavan.Common.Services.IO.ICollectionStorage<T>
	{
		/// <summary>
		/// Protected so LegacySerializableStorage can pass the same name and binder to its reader.
		/// </summary>
		protected string fileName;
		protected SerializationBinder binder;

		#region implementation

		public SerializableStorage(SerializationBinder binder, string fileName)
		{
			this.fileName = fileName;
			this.binder = binder;
		}

		#endregion

		/// <summary>
		/// Raised after each item that Save writes, carrying the stream position just past that
		/// item.
		/// </summary>
		public event EventHandler<Ellavan.Common.Services.IO.PositionChangedEventArgs> PositionChanged;

		/// <summary>
		/// Returns a reader over the file rather than a loaded list. A missing file, or an
		/// exception while constructing the reader, gives an empty list.
		/// </summary>
		public virtual IEnumerable<T> Load()
		{
			try
			{
				if (File.Exists(fileName))
				{
					return new SerializableItemReader<T>(this.binder, fileName);
				}
				else
				{
					Trace.TraceInformation("ConfigurationManager - file with name {0} would be considered as not found", fileName);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceInformation("ConfigurationManager - file with name {0} have thrown a exception - we will handle this situation as missed file. Exception {1}", fileName, ex.ToString());
			}
			return new List<T>();
		}

		/// <summary>
		/// Appends the items after whatever the file already holds, one BinaryFormatter record
		/// each. The binder is not used for writing.
		/// </summary>
		public void Save(IEnumerable<T> items)
		{
			try
			{
				using (FileStream secondStream = new FileStream(this.fileName, FileMode.Append, FileAccess.Write, FileShare.Write))
				{
					var fmt = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
					foreach (T item in items)
					{
						fmt.Serialize(secondStream, item);
						// Handlers see the offset after each item, which can later serve as a
						// reader Position.
						if (PositionChanged != null)
						{
							PositionChanged(this, new Ellavan.Common.Services.IO.PositionChangedEventArgs(secondStream.Position));
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure deletes the whole file, including one thrown while enumerating items
				// or by a handler, so records from earlier saves are lost too. Nothing is rethrown
				// to the caller.
				Trace.TraceInformation("ConfigurationManager - save operation for file \"{0}\" failed - we will delete the file. Exception {1}", fileName, ex);
				Ellavan.Common.Services.IO.FileHelper.DeleteFileSafe(fileName);
			}
		}

		/// <summary>
		/// After Clear, Load finds no file and returns an empty list.
		/// </summary>
		public void Clear()
		{
			Ellavan.Common.Services.IO.FileHelper.DeleteFileSafe(fileName);
		}

	}
}
