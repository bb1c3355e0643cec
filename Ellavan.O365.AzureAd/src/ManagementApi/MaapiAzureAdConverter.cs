/*
 * Turns JSON audit-log content into MaapiAzureAdEvent objects, one event per top-level JSON
 * record. For each record, four simple fields are copied as properties first. Next, the modified
 * and extended property arrays are parsed, with nested JSON in their values flattened into
 * separately named properties, and the two lists are merged. Then actor and target accounts are
 * filled, and the remaining top-level keys are dispatched through a static handler table. The only
 * shared state is the two static read-only tables, which are never modified after initialisation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.AzureApi.ManagementApi;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.ManagementApi
{
	/// <summary>
	/// Stateless apart from the static tables, so one instance can convert any number of contents.
	/// </summary>
	public class MaapiAzureAdConverter : IAuditLogEventConverter<MaapiAzureAdEvent>
	{
		/// <summary>Coverts content from activity feeds into collection of audit events.</summary>
		public Collection<MaapiAzureAdEvent> Convert(SubscriptionContent content)
		{
			// TimeWritten comes from the subscription content, not the JSON, and is stamped on
			// every event after parsing.
			var events = ConvertToEvents(content.Content);
			foreach (var e in events)
				e.TimeWritten = content.TimeWritten;
			return events;
		}

		///<summary>Converts Json string to an event collection.</summary>
		public static Collection<MaapiAzureAdEvent> ConvertToEvents(string json)
		{
			Trace.TraceInformation("Received audit log content: {0}", json);
			var result = new Collection<MaapiAzureAdEvent>();
			// There is no try/catch around DeserializeRecord, so a throwing handler (for example a
			// malformed Id Guid) aborts the whole batch.
			foreach (var jsonRecord in JsonDeserializer.Deserialize(json))
				result.Add(DeserializeRecord(jsonRecord));

			return result;
		}

		private static MaapiAzureAdEvent DeserializeRecord(JsonNode jsonRecord)
		{
			var result = new MaapiAzureAdEvent();
			// Running this first puts the four copied fields at the front of Properties, ahead of
			// the merged lists.
			FillEventProperties(result, jsonRecord);

			var properties = GetProperties(jsonRecord);
			var extendedProperties = GetExtendedProperties(jsonRecord);

			// When a name appears in both lists, the modified-properties entry wins.
			result.Properties.AddRange(MergeProperties(properties, extendedProperties));

			FillEventActors(AzureAdAuditData.Actor, result.Actor, jsonRecord);
			FillEventActors(AzureAdAuditData.Target, result.Target, jsonRecord);

			// The handler loop runs after all properties are added, so the ResultStatus handler
			// appends AuthenticationDetail after them. The ignore check is case-insensitive, but
			// the handler lookup uses the dictionary's default case-sensitive comparer.
			foreach (var propName in jsonRecord.Properties.Keys)
			{
				if (propertiesToIgnore.Any(name => name.EqualsOrdinalIgnoreCase(propName)))
					continue;

				if (!AzureAdSupportedEvents.TryGetValue(propName, out var propertyHandler))
					continue;

				propertyHandler(result, jsonRecord.Properties[propName].GetValue(), jsonRecord);
			}

			return result;
		}

		// Properties and ExtendedProperties may contain multiple properties with the same name (while names must be unique). So need to merge them
		private static IEnumerable<MaapiProperty> MergeProperties(List<MaapiProperty> properties, List<MaapiProperty> extendedProperties)
		{
			// Example: properties [A,B] and extended [B,C] give A, B (from properties), C. The
			// name match is case-sensitive, and duplicates within the same list are kept.
			var propNames = new HashSet<string>(properties.Select(p => p.Name));
			return properties.Concat(extendedProperties.Where(p => !propNames.Contains(p.Name)));
		}

		private static List<MaapiProperty> ParseExtendedProperties(string json)
		{
			var result = new List<MaapiProperty>();

			// A null argument throws to the caller, while a parse error is only logged and returns
			// whatever was collected before the failure.
			ThrowHelper.ThrowIfNull(json, nameof(json));

			try
			{
				//extendedProperties:[{"name":"UserAgent","value":"Mozilla Compatible Agent"}]
				var nodeMtchs = JsonDeserializer.Deserialize(json);
				foreach (var match in nodeMtchs)
					result.AddRange(ParseExtendedProperties(match));
			}
			catch (Exception ex)
			{
				Trace.TraceWarning("Failed to convert ExtendedProperties '{0}', {1}", json, ex);
			}

			return result;
		}

		/// <summary>
		/// Only the newValue and oldValue keys are read, so a node carrying neither adds no
		/// property. Example: name "Addr", newValue "{\"City\":\"A\"}", oldValue "{\"City\":\"B\"}"
		/// gives City (alias Addr) with current A and previous B. Addr itself gets no plain values
		/// and is dropped.
		/// </summary>
		private static IEnumerable<MaapiProperty> ParseExtendedProperties(JsonNode extendedProperty)
		{
			var result = new List<MaapiProperty>();

			if (extendedProperty.TryGetProperty("name", out var name))
			{
				//extendedProperty:{"name":"extendedauditeventcategory","value":"User"}
				var mapiProperty = new MaapiProperty();

				mapiProperty.Name = name;
				if (extendedProperty.Properties.TryGetValue("newValue", out var newValue))
				{
					var extNewValue = ExtractModifiedProperties(newValue, name);
					mapiProperty.CurrentValue.AddRange(extNewValue.NewValues());
					result.AddRange(extNewValue.Properties());
				}

				if (extendedProperty.Properties.TryGetValue("oldValue", out var oldValue))
				{
					var extOldValue = ExtractModifiedProperties(oldValue, name);
					// Plain old values go to the main property's PreviousValue; only the flattened
					// sub-properties need matching below.
					mapiProperty.PreviousValue.AddRange(extOldValue.NewValues()); //Better to add 'As Is'
					foreach (var pr in extOldValue.Properties())
					{
						//Try to find property with the same name, if found then process it in a special way
						var existingProp = result.FirstOrDefault(p => p.Name.EqualsOrdinalIgnoreCase(pr.Name));
						if (existingProp != null)
						{
							existingProp.PreviousValue.AddRange(pr.CurrentValue); //Process it as 'new' value
						}
						else
						{
							// Flattening always writes into CurrentValue, so the value is moved to
							// PreviousValue for an old-only sub-property.
							pr.PreviousValue.AddRange(pr.CurrentValue);
							pr.CurrentValue.Clear();
							result.Add(pr);
						}
					}
				}

				// The main property is added last, and only if it received plain values.
				if (mapiProperty.PreviousValue.IsNonEmpty() || mapiProperty.CurrentValue.IsNonEmpty())
					result.Add(mapiProperty);
			}

			return result;
		}

		/// <summary>
		/// A string value is trimmed and, if it holds an object or a single-item array, parsed and
		/// flattened. Otherwise it is kept as one plain value, with null becoming an empty string.
		/// A non-string value is flattened directly.
		/// </summary>
		private static ExtractedNewValues ExtractModifiedProperties(JsonVal m, string propName)
		{
			var extractedOld = new ExtractedNewValues();

			if (m.Type == JsonValueType.String)
			{
				var val = MaapiConversionHelper.GetTrimmedValue(m);

				if (TryParseStructure(val, out var jsonVal))
					ExtractModifiedProperties(propName, null, jsonVal, extractedOld);
				else
					extractedOld.NewValues().Add(val ?? string.Empty);
			}
			else
			{
				ExtractModifiedProperties(propName, null, m, extractedOld);
			}

			return extractedOld;
		}

		private static bool TryParseStructure(string val, out JsonVal jsonVal)
		{
			// Only text starting with { or [ is parsed. Example: "[\"Dlp\",\"Dlp\"]" has two items
			// and returns false, so it stays a string, while "[\"Dlp\"]" parses.
			if (!val.StartsWith("{") && !val.StartsWith("["))
			{
				jsonVal = null;
				return false;
			}

			try
			{
				// val contains structure/collection, try to parse
				jsonVal = JsonDeserializer.DeserializeValue(val);

				// Collections with more than one item are kept as a plain string value
				if (jsonVal.Type == JsonValueType.Array && jsonVal.GetValues().Count() > 1)
					return false;

				return true;
			}
			catch (Exception)
			{ }

			// Reached when parsing throws; the exception is swallowed and the value is treated as
			// plain text.
			jsonVal = null;
			return false;
		}

		// Flatten json and convert properties that value = [array] => each item of [array] processed separately as property with the same name
		private static void ExtractModifiedProperties(string firstName, string alias, JsonVal val, ExtractedNewValues result)
		{
			// A string or null leaf becomes one property. The alias is the immediate parent key,
			// so P:{"a":{"b":"x"}} yields b with alias a. Values of any other type add nothing.
			if (val == null || val.Type == JsonValueType.String)
			{
				MaapiProperty mapiProperty;
				if (alias != null)
					mapiProperty = new MaapiAliasProperty { Alias = alias, Name = firstName };
				else
					mapiProperty = new MaapiProperty { Name = firstName };

				mapiProperty.CurrentValue.Add(val == null ? string.Empty : MaapiConversionHelper.GetTrimmedValue(val));
				result.Properties().Add(mapiProperty);
			}
			else if (val.Type == JsonValueType.Array)
			{
				var valElements = val.GetValues();
				if (valElements.Any())
				{
					foreach (var v in valElements)
						ExtractModifiedProperties(firstName, alias, v, result);
				}
				else // Empty array []
				{
					// An empty array still records the name, with a single empty-string value.
					ExtractModifiedProperties(firstName, alias, null, result);
				}
			}
			else if (val.Type == JsonValueType.JsonNode)
			{
				foreach (var jsonProp in val.GetNodeValue().Properties)
					ExtractModifiedProperties(jsonProp.Key, firstName, jsonProp.Value, result);
			}
		}

		/// <summary>
		/// These four keys are also in propertiesToIgnore, so the handler loop does not process
		/// them again.
		/// </summary>
		private static void FillEventProperties(MaapiAzureAdEvent e, JsonNode record)
		{
			foreach (var key in record.Properties.Keys)
			{
				if (key.EqualsOrdinalIgnoreCase(AzureAdAuditData.ClientIp)
					|| key.EqualsOrdinalIgnoreCase(AzureAdAuditData.UserKey)
					|| key.EqualsOrdinalIgnoreCase(AzureAdAuditData.Error)
					|| key.EqualsOrdinalIgnoreCase(AzureAdAuditData.UserType))
				{
					var p = new MaapiProperty();
					p.Name = key;
					p.CurrentValue.Add((string)record.Properties[key].GetValue());
					e.Properties.Add(p);
				}
			}
		}

		private static void FillEventActors(string jsonAttributeName, Account result, JsonNode record)
		{
			// The attribute is expected to be an array of account objects.
			if (record.Properties.TryGetValue(jsonAttributeName, out var jsonArray))
				FillEventActors(result, jsonArray.GetValues());
		}

		private static void FillEventActors(Account actor, IEnumerable<JsonVal> targetsOrActors)
		{
			foreach (var actorArray in targetsOrActors)
			{
				// Later entries of the same type overwrite earlier ones, so one Account gathers
				// identifiers from all entries.
				if (actorArray.Type != JsonValueType.JsonNode)
					continue;

				JsonNode targetNode = actorArray.GetNodeValue();
				if (!targetNode.TryGetProperty(AzureAdAuditData.AccountId, out string accountName)
					|| !targetNode.TryGetProperty(AzureAdAuditData.Type, out string accountTypeCode))
				{
					Trace.TraceWarning("Actor data is missing mandatory attributes.");
					continue;
				}

				// Type is a numeric code; Convert.ToInt32 throws on non-numeric text, and codes
				// without a case below are ignored.
				var accountType = (Aad.RecordType)System.Convert.ToInt32(accountTypeCode);
				switch (accountType)
				{
					case Aad.RecordType.UserGuid:
						// Keeps the text after the first underscore; with no underscore, or one at
						// index 0, Guid is left unchanged.
						var guidStart = accountName.IndexOf("_", StringComparison.OrdinalIgnoreCase);
						if (guidStart > 0)
							actor.Guid = new Guid(accountName.Substring(guidStart + 1)); //Format is "<guid>_<guid>"
						break;
					case Aad.RecordType.UserName:
						actor.Name = accountName;
						break;
					case Aad.RecordType.SharePointGuid:
						var spGuidStart = accountName.IndexOf("_", StringComparison.OrdinalIgnoreCase);
						if (spGuidStart > 0)
							actor.Guid = new Guid(accountName.Substring(spGuidStart + 1)); //Format is "<guid>_<guid>"
						break;
					case Aad.RecordType.Puid:
						actor.Puid = accountName;
						break;
					case Aad.RecordType.ServicePrincipalName:
						actor.Spn = accountName;
						break;
					case Aad.RecordType.PrincipalName:
						actor.PrincipalName = accountName;
						break;
				}
			}
		}

		private static List<MaapiProperty> GetProperties(JsonNode jsonRecord)
		{
			var result = new List<MaapiProperty>();

			// A record without ModifiedProperties contributes nothing here.
			if (!jsonRecord.Properties.TryGetValue(AzureAdAuditData.ModifiedProperties, out var jsonArray))
				return result;

			var propArray = jsonArray.GetValues();

			// Properties fields (array)/[{"name":"ReportType","oldValue":"[]","newValue":"[\"Dlp\",\"Dlp\"]"}]
			var properties = MaapiConversionHelper.ParseProperties(propArray);
			var deviceProperties = new List<MaapiProperty>();
			foreach (var prop in properties)
			{
				// The wrapper property is kept as well as anything parsed out of it.
				result.Add(prop);
				if (prop.Name.EqualsOrdinalIgnoreCase(AzureAdAuditData.ModifiedExtendedProperties))
				{
					// Only the first current and first previous value are parsed, each as a JSON
					// array of name/newValue/oldValue nodes.
					if (prop.CurrentValue.IsNonEmpty())
						result.AddRange(ParseExtendedProperties(prop.CurrentValue.First()));

					if (prop.PreviousValue.IsNonEmpty())
						result.AddRange(ParseExtendedProperties(prop.PreviousValue.First()));
				}
				else if (prop.Name.EqualsOrdinalIgnoreCase(AzureAdAuditData.DeviceProperties))
					//Add extra property added to DeviceProperties json structure: [{"oldValue":null,"newValue":"{\"Name\": \"OS\", \"Value\": \"Windows10\"}","name":"DeviceProperties"}]
					deviceProperties.AddRange(ParseDeviceProperties(prop.CurrentValue.First()));
			}

			// Device properties are added only when no existing name matches (case-sensitive), so
			// modified and extended values take priority.
			if (deviceProperties.Count > 0)
			{
				var propNames = new HashSet<string>(result.Select(p => p.Name));
				result.AddRange(deviceProperties.Where(p => !propNames.Contains(p.Name)));
			}

			return result;
		}

		private static List<MaapiProperty> GetExtendedProperties(JsonNode jsonRecord)
		{
			var result = new List<MaapiProperty>();

			if (!jsonRecord.Properties.TryGetValue(AzureAdAuditData.ExtendedProperties, out var jsonArray))
				return result;

			//Extended properties fields (array)/extendedProperties:[{"name":"UserAgent","value":"Mozilla Compatible Agent"}]
			foreach (var jsonVal in jsonArray.GetValues())
			{
				// Entries that are not JSON objects are skipped.
				JsonNode reqPar = jsonVal.GetNodeValue();
				if (reqPar == null)
					continue;

				result.AddRange(ParseExtendedProperties(reqPar));
			}

			return result;
		}

		private static IEnumerable<MaapiProperty> ParseDeviceProperties(string json)
		{
			ThrowHelper.ThrowIfNull(json, nameof(json));

			var result = new List<MaapiProperty>();

			try
			{
				// {"Name":"OS","Value":"Unknown"}
				foreach (var jsonNode in JsonDeserializer.Deserialize(json))
				{
					// An object without a Name key contributes nothing.
					if (jsonNode.TryGetProperty(AzureAdAuditData.Name, out var name))
					{
						// Every other key, including Name itself, becomes "<Name>_<key>". Example:
						// {"Name":"OS","Value":"Windows10"} gives OS_Name=OS and
						// OS_Value=Windows10.
						foreach (var p in jsonNode.Properties.Where(p => !SkipModifedProperty(p.Key)))
						{
							var mapiProperty = new MaapiProperty
							{
								Name = name + "_" + p.Key,
							};
							mapiProperty.CurrentValue.Add(MaapiConversionHelper.GetTrimmedValue(p.Value));
							result.Add(mapiProperty);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.TraceWarning("Failed to convert DeviceProperties '{0}', {1}", json, ex);
			}

			return result;
		}

		private static bool SkipModifedProperty(string propName)
		{
			// Keeps the nested ExtendedProperties and DeviceProperties keys from being emitted as
			// device properties.
			return "ExtendedProperties".EqualsOrdinalIgnoreCase(propName)
				|| "DeviceProperties".EqualsOrdinalIgnoreCase(propName);
		}

		/// <summary>
		/// Each handler receives the raw value as a string plus the whole record, so it can consult
		/// sibling keys regardless of iteration order.
		/// </summary>
		private static readonly Dictionary<string, Action<MaapiAzureAdEvent, string, JsonNode>> AzureAdSupportedEvents
			= new Dictionary<string, Action<MaapiAzureAdEvent, string, JsonNode>>
			{
				{AzureAdAuditData.TimeGenerated, (e, s, json) => {e.TimeGenerated = DateTime.Parse(s); if (e.TimeGenerated.Kind == DateTimeKind.Unspecified) e.TimeGenerated = DateTime.SpecifyKind(e.TimeGenerated, DateTimeKind.Utc);}},
				{AzureAdAuditData.ObjectId, (e, s, json) => e.ObjectId = s},
				{AzureAdAuditData.Id, (e, s, json) => e.Id = new Guid(s)},
				{AzureAdAuditData.UserId, (e, s, json) => e.UserId = s},
				{AzureAdAuditData.OperationType, (e, s, json) =>
				{
					// A Modify code maps to AzureAccountModification and any other code to
					// AzureOtherEvents. The two failed-sign-in operation names then override this
					// to AzureAccountLogon.
					e.EventType = Aad.OperationType.Modify == (Aad.OperationType)System.Convert.ToInt32(s) ? O365EventType.AzureAccountModification : O365EventType.AzureOtherEvents;
					if (json.TryGetProperty(AzureAdAuditData.Operation, out var error) &&
						(error.EqualsOrdinalIgnoreCase("InvalidUserNameOrPassword") || error.EqualsOrdinalIgnoreCase("UserStrongAuthClientAuthNRequired")))
						e.EventType = O365EventType.AzureAccountLogon;
				}},
				{AzureAdAuditData.Workload, (e, s, json) =>
				{
					// Any workload other than Exchange is treated as AzureActiveDirectory.
					if (s.EqualsOrdinalIgnoreCase("AzureActiveDirectory"))
					{
						e.Workload = WorkloadType.AzureActiveDirectory;
					}
					else if (s.EqualsOrdinalIgnoreCase("Exchange"))
					{
						e.Workload = WorkloadType.Exchange;
					}
					else
					{
						e.Workload = WorkloadType.AzureActiveDirectory;
					}
				}},
				{AzureAdAuditData.ResultStatus, (e, s, json) =>
				{
					// DisabledAccount counts as success alongside Success and Succeeded.
					if (s.EqualsOrdinalIgnoreCase(AzureAdAuditData.Success) || s.EqualsOrdinalIgnoreCase(AzureAdAuditData.Succeeded) || s.EqualsOrdinalIgnoreCase(AzureAdAuditData.DisabledAccount))
						e.Succeeded = true;
					else
						e.Succeeded = false;

					// A bad-password operation with non-empty AuthenticationDetail forces failure
					// and records the detail as a property.
					if (json.TryGetProperty(AzureAdAuditData.Operation, out var error) && error.EqualsOrdinalIgnoreCase("InvalidUserNameOrPassword")
						&& json.TryGetProperty(AzureAdAuditData.AuthenticationDetail, out var authDetail) && !string.IsNullOrEmpty(authDetail))
					{
						e.Succeeded = false;
						var p = new MaapiProperty { Name = AzureAdAuditData.AuthenticationDetail };
						p.CurrentValue.Add(authDetail);
						e.Properties.Add(p);
					}
				}},
				{AzureAdAuditData.Operation, (e, s, json) =>
				{
					//Trim '.' at the end of the stored name; the names below are matched as they come, with it
					e.Operation = s.TrimEnd('.');
					// Matching is against the untrimmed value; any name not listed falls back to
					// Modify.
					if (s.EqualsOrdinalIgnoreCase("Add user."))
						e.OperationType = MaapiAzureAdOperation.Add;
                    else if (s.EqualsOrdinalIgnoreCase("Delete user."))
						e.OperationType = MaapiAzureAdOperation.Remove;
                    else if (s.EqualsOrdinalIgnoreCase("Add user (with template)."))
						e.OperationType = MaapiAzureAdOperation.Add;
                    else if (s.EqualsOrdinalIgnoreCase("Delete user (with template)."))
						e.OperationType = MaapiAzureAdOperation.Remove;
                    else if (s.EqualsOrdinalIgnoreCase("Disable account."))
						e.OperationType = MaapiAzureAdOperation.Remove;
                    else if (s.EqualsOrdinalIgnoreCase("Enable account."))
						e.OperationType = MaapiAzureAdOperation.Remove;
                    else if (s.EqualsOrdinalIgnoreCase("Add contact."))
						e.OperationType = MaapiAzureAdOperation.Add;
                    else if (s.EqualsOrdinalIgnoreCase("Set company contact information."))
						e.OperationType = MaapiAzureAdOperation.Add;
                    else if (s.EqualsOrdinalIgnoreCase("Add device."))
						e.OperationType = MaapiAzureAdOperation.Add;
                    else if (s.EqualsOrdinalIgnoreCase("Update device."))
						e.OperationType = MaapiAzureAdOperation.Remove;
                    else if (s.EqualsOrdinalIgnoreCase("Change user license."))
						e.OperationType = MaapiAzureAdOperation.Add;
                    else if (s.EqualsOrdinalIgnoreCase("Remove member from group") || s.EqualsOrdinalIgnoreCase("Remove member from group."))
						e.OperationType = MaapiAzureAdOperation.Remove;
					else
						e.OperationType = MaapiAzureAdOperation.Modify;
				}},
			};

		/// <summary>
		/// Holds the two outputs of one flattening, plain values and sub-properties, for either the
		/// newValue or the oldValue side.
		/// </summary>
		private class ExtractedNewValues
		{
			private readonly Collection<string> m_newValues = new Collection<string>();
			private readonly Collection<MaapiProperty> m_properties = new Collection<MaapiProperty>();

			public Collection<string> NewValues() => m_newValues;
			public Collection<MaapiProperty> Properties() => m_properties;
		}

		/// <summary>
		/// Keys already consumed by dedicated code above; they are matched case-insensitively
		/// through Any rather than by set lookup.
		/// </summary>
		private static readonly HashSet<string> propertiesToIgnore = new HashSet<string>()
		{
			AzureAdAuditData.ClientIp,
			AzureAdAuditData.UserKey,
			AzureAdAuditData.Error,
			AzureAdAuditData.UserType,
			AzureAdAuditData.ModifiedProperties,
			AzureAdAuditData.Actor,
			AzureAdAuditData.Target,
			AzureAdAuditData.ExtendedProperties
		};
	}
}
