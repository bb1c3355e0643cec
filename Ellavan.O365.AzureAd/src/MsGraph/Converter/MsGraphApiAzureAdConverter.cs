/*
 * Turns directory audit JSON from Microsoft Graph into MaapiAzureAdEvent objects. Each top-level
 * JSON object is walked once: the result, activity, time, initiator, target resources and
 * additional details are each sent to a dedicated helper, and all other keys are copied as plain
 * properties. Modified properties of the target may hold serialized dictionary text, which is
 * parsed again and flattened into nested name/alias properties. An object becomes an event only if
 * it yields a target account with a name, principal name or non-empty GUID. Otherwise it yields
 * nothing, so a batch can return fewer events than input objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.AzureApi.ManagementApi;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAd.MsGraph.Converter;
using Account = Ellavan.O365.AzureAd.ManagementApi.Account;

namespace Ellavan.O365.AzureAd.MsGraph.Converter
{
	public class MsGraphApiAzureAdConverter : IAuditLogEventConverter<MaapiAzureAdEvent>
	{
		/// <summary>
		/// Stores the raw activity text as Operation and classifies it by ordinal, case-insensitive
		/// comparison against the ActivityName constants. Each match returns at once with Add or
		/// Remove.
		/// </summary>
		private static void Convert(MaapiAzureAdEvent ev, string activity)
		{
			ev.Operation = activity;

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Add1))
			{
				ev.OperationType = MaapiAzureAdOperation.Add;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Remove1))
			{
				ev.OperationType = MaapiAzureAdOperation.Remove;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Add2))
			{
				ev.OperationType = MaapiAzureAdOperation.Add;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Remove2))
			{
				ev.OperationType = MaapiAzureAdOperation.Remove;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Remove3))
			{
				ev.OperationType = MaapiAzureAdOperation.Remove;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Remove4))
			{
				ev.OperationType = MaapiAzureAdOperation.Remove;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Add3))
			{
				ev.OperationType = MaapiAzureAdOperation.Add;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Add4))
			{
				ev.OperationType = MaapiAzureAdOperation.Add;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Add5))
			{
				ev.OperationType = MaapiAzureAdOperation.Add;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Remove5))
			{
				ev.OperationType = MaapiAzureAdOperation.Remove;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Add6))
			{
				ev.OperationType = MaapiAzureAdOperation.Add;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Remove6) ||
				activity.EqualsOrdinalIgnoreCase(ActivityName.Remove7))
			{
				ev.OperationType = MaapiAzureAdOperation.Remove;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Add7))
			{
				ev.OperationType = MaapiAzureAdOperation.Add;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Remove8) ||
				activity.EqualsOrdinalIgnoreCase(ActivityName.Remove9))
			{
				ev.OperationType = MaapiAzureAdOperation.Remove;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Add8))
			{
				ev.OperationType = MaapiAzureAdOperation.Add;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Remove10) ||
				activity.EqualsOrdinalIgnoreCase(ActivityName.Remove11))
			{
				ev.OperationType = MaapiAzureAdOperation.Remove;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Add9))
			{
				ev.OperationType = MaapiAzureAdOperation.Add;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Remove12) ||
				activity.EqualsOrdinalIgnoreCase(ActivityName.Remove13))
			{
				ev.OperationType = MaapiAzureAdOperation.Remove;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Add10))
			{
				ev.OperationType = MaapiAzureAdOperation.Add;
				return;
			}

			if (activity.EqualsOrdinalIgnoreCase(ActivityName.Remove14) ||
				activity.EqualsOrdinalIgnoreCase(ActivityName.Remove15))
			{
				ev.OperationType = MaapiAzureAdOperation.Remove;
				return;
			}

			// Any activity that matched none of the constants above counts as a modification.
			ev.OperationType = MaapiAzureAdOperation.Modify;
		}

		/// <summary>
		/// ConvertToEvents first stamps every event with the current UTC time; this loop then
		/// overwrites that with the subscription's own TimeWritten, so the subscription time is
		/// what callers see.
		/// </summary>
		public Collection<MaapiAzureAdEvent> Convert(SubscriptionContent content)
		{
			var collection = ConvertToEvents(content.Content);

			foreach (var ev in collection)
			{
				ev.TimeWritten = content.TimeWritten;
			}

			return collection;
		}

		/// <summary>
		/// The whole raw payload is traced before parsing. The clock is read once, so every event
		/// from one payload shares the same TimeWritten.
		/// </summary>
		public Collection<MaapiAzureAdEvent> ConvertToEvents(string s)
		{
			Trace.TraceInformation("Converting MS Graph Api Azure Ad content: {0}", s);

			var result = new Collection<MaapiAzureAdEvent>();

			var nodes = JsonDeserializer.Deserialize(s);

			var currentTime = DateTime.UtcNow;

			foreach (var node in nodes)
			{
				foreach (var ev in Convert(node))
				{
					ev.TimeWritten = currentTime;
					result.Add(ev);
				}
			}

			return result;
		}

		/// <summary>
		/// Same flow as the string overload, but for values that are already parsed; each value
		/// must hold an object node.
		/// </summary>
		public Collection<MaapiAzureAdEvent> ConvertToEvents(ICollection<JsonVal> values)
		{
			var result = new Collection<MaapiAzureAdEvent>();

			var currentTime = DateTime.UtcNow;

			foreach (var value in values)
			{
				foreach (var ev in Convert(value.GetNodeValue()))
				{
					ev.TimeWritten = currentTime;
					result.Add(ev);
				}
			}

			return result;
		}

		/// <summary>
		/// Builds at most one event from one audit record. The targets dictionary starts empty, so
		/// a record without a TargetResources key always reaches the discard path below.
		/// </summary>
		private static IEnumerable<MaapiAzureAdEvent> Convert(JsonNode node)
		{
			var result = new List<MaapiAzureAdEvent>();

			var targets = new Dictionary<Account, List<MaapiProperty>>();

			var ev = new MaapiAzureAdEvent { Workload = WorkloadType.AzureActiveDirectory, Id = Guid.NewGuid() };
			// Id is pre-seeded so that, after being copied as RequestId, it is not also copied
			// under its own name by the generic branch at the end of the loop.
			var excluded = new List<string>{PropertyName.Id };

			foreach (var key in node.Properties.Keys)
			{
				// This branch has no continue; the excluded check further down is what stops the
				// Id from being added a second time.
				if (key.EqualsOrdinalIgnoreCase(PropertyName.Id))
				{
					ev.Properties.Add(new MaapiProperty()
					{
						Name = PropertyName.RequestId,
						CurrentValue = { node.Properties[key].GetValue() }
					});
				}

				if (key.EqualsOrdinalIgnoreCase(PropertyName.Result))
				{
					// Succeeded is true only for the success value, ignoring case; every other
					// result, including failure texts, gives false.
					ev.Succeeded = node.Properties[key].GetValue().EqualsOrdinalIgnoreCase(ResultValue.Success);
					excluded.Add(PropertyName.Result);
					continue;
				}

				if (key.EqualsOrdinalIgnoreCase(PropertyName.Activity))
				{
					Convert(ev, node.Properties[key].GetValue());
					excluded.Add(PropertyName.Activity);
					continue;
				}

				if (key.EqualsOrdinalIgnoreCase(PropertyName.TimeGenerated))
				{
					// DateTime.Parse follows the current culture and throws on text it cannot
					// read, which aborts the whole payload. A value without an offset is taken as
					// local time before conversion to UTC.
					ev.TimeGenerated = DateTime.Parse(node.Properties[key].GetValue()).ToUniversalTime();
					excluded.Add(PropertyName.TimeGenerated);
					continue;
				}

				if (key.EqualsOrdinalIgnoreCase(PropertyName.InitiatedBy))
				{
					ConvertInitiatedBy(ev, node);
					excluded.Add(PropertyName.InitiatedBy);
					continue;
				}

				if (key.EqualsOrdinalIgnoreCase(PropertyName.TargetResources))
				{
					// Replaces the empty dictionary with one entry per target resource.
					Convert(node, out targets);
					excluded.Add(PropertyName.TargetResources);
					continue;
				}

				if (key.EqualsOrdinalIgnoreCase(PropertyName.AdditionalDetails))
				{
					ConvertAdditionalDetails(ev, node);
					excluded.Add(PropertyName.AdditionalDetails);
					continue;
				}

				if (excluded.Any(x => x.EqualsOrdinalIgnoreCase(key)))
				{
					continue;
				}

				var prop = new MaapiProperty { Name = key };
				prop.CurrentValue.Add(node.Properties[key].GetValue());
				ev.Properties.Add(prop);
			}

			// Only the first enumerated target is used; any further targets and their modified
			// properties are not kept. When the dictionary is empty, FirstOrDefault returns a pair
			// with a null Key.
			var target = targets.FirstOrDefault();

			if (target.Key == null || Discard(target.Key))
			{
				return result;
			}

			ev.Target = target.Key;

			// The target's modified properties are appended after the record's own properties.
			ev.Properties.AddRange(target.Value);

			result.Add(ev);

			return result;
		}

		// discard messages that don't have target
		private static bool Discard(Account account)
		{
			// A target is kept if any one of the three identifiers is present. For example, a
			// target with only a display name has its Name set and is not discarded.
			if (!string.IsNullOrEmpty(account.Name))
				return false;

			if (!string.IsNullOrEmpty(account.PrincipalName))
				return false;

			if (account.Guid != Guid.Empty)
				return false;

			return true;
		}

		/// <summary>
		/// Every field of every additionalDetails object becomes its own event property, so
		/// duplicate field names across objects are all kept.
		/// </summary>
		private static void ConvertAdditionalDetails(MaapiAzureAdEvent ev, JsonNode node)
		{
			if (!node.Properties.TryGetValue(PropertyName.AdditionalDetails, out var detailsArray))
				return;

			foreach (var value in detailsArray.GetValues())
			{
				foreach (var prop in value.GetNodeValue().Properties)
				{
					var mp = new MaapiProperty { Name = prop.Key };
					mp.CurrentValue.Add(prop.Value.GetValue());
					ev.Properties.Add(mp);
				}
			}
		}

		/// <summary>
		/// Builds one Account and its list of modified properties for each target resource.
		/// Dictionary.Add throws if Account equality treats two targets as the same key.
		/// </summary>
		private static void Convert(JsonNode node, out Dictionary<Account, List<MaapiProperty>> result)
		{
			result = new Dictionary<Account, List<MaapiProperty>>();

			if (!node.Properties.TryGetValue(PropertyName.TargetResources, out var values))
				return;

			foreach (var value in values.GetValues())
			{
				var ep = new Account();

				var props = new List<MaapiProperty>();

				foreach (var prop in value.GetNodeValue().Properties)
				{
					// An id that is not a GUID is kept as the Name. If displayName comes earlier
					// in the object, this overwrites it; if it comes later, the id text wins
					// because DisplayName only fills an empty Name.
					if (PropertyName.Id.EqualsOrdinalIgnoreCase(prop.Key))
					{
						var val = prop.Value.GetValue();
						if (val == null || val.EqualsOrdinalIgnoreCase(ValueName.Empty))
						{
							ep.Guid = Guid.Empty;
							continue;
						}

						if (MsGraphApiConversionHelper.TryParseGuid(val, out var guid))
						{
							ep.Guid = guid;
							continue;
						}

						ep.Name = val;
						continue;
					}

					if (PropertyName.DisplayName.EqualsOrdinalIgnoreCase(prop.Key))
					{
						if (string.IsNullOrEmpty(ep.Name))
						{
							ep.Name = prop.Value.GetValue();
						}

						continue;
					}

					if (PropertyName.PrincipalName.EqualsOrdinalIgnoreCase(prop.Key))
					{
						ep.PrincipalName = prop.Value.GetValue();
						continue;
					}

					if (PropertyName.ModifiedProperties.EqualsOrdinalIgnoreCase(prop.Key))
					{
						// Reads modifiedProperties again from the target object itself, replacing
						// the empty list created above.
						props = ConvertModifiedProperties(value.GetNodeValue());
					}
				}

				result.Add(ep, props);
			}
		}

		/// <summary>
		/// Returns nothing when displayName is missing. Otherwise new values become CurrentValue
		/// and old values PreviousValue. Dictionary-shaped values are flattened into sub-properties
		/// and merged by name. Example: if the new value flattens to A=[1] and the old value to
		/// A=[0], B=[x], the result is A with current [1] and previous [0], plus B with current
		/// empty and previous [x].
		/// </summary>
		private static IEnumerable<MaapiProperty> ConvertModifiedProperty(JsonNode node)
		{
			var result = new List<MaapiProperty>();

			if (node.TryGetProperty(PropertyName.DisplayName, out var name))
			{
				var prop = new MaapiProperty { Name = name };

				if (node.Properties.TryGetValue(PropertyName.NewValue, out var newvalue))
				{
					var nvp = Convert(newvalue, name);
					prop.CurrentValue.AddRange(Convert(nvp.Values));
					result.AddRange(nvp.Properties);
				}

				if (node.Properties.TryGetValue(PropertyName.OldValue, out var oldvalue))
				{
					var nvp = Convert(oldvalue, name);
					prop.PreviousValue.AddRange(Convert(nvp.Values));
					foreach (var current in nvp.Properties)
					{
						// Matches only against sub-properties already in the result, by name and
						// ignoring case; the first match wins.
						var pp = result.FirstOrDefault(x => x.Name.EqualsOrdinalIgnoreCase(current.Name));
						if (pp != null)
						{
							pp.PreviousValue.AddRange(current.CurrentValue);
						}
						else
						{
							// An old sub-property with no new counterpart keeps its values only as
							// previous ones.
							current.PreviousValue.AddRange(current.CurrentValue);
							current.CurrentValue.Clear();
							result.Add(current);
						}
					}
				}

				// When both sides were dictionaries, the parent has no values of its own and is
				// left out, leaving only the flattened sub-properties.
				if (!prop.PreviousValue.IsNullOrEmpty() || !prop.CurrentValue.IsNullOrEmpty())
				{
					result.Add(prop);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns a new collection with InitialValueTag removed from each value; the input is not
		/// changed.
		/// </summary>
		private static Collection<string> Convert(Collection<string> current)
		{
			var result = new Collection<string>();

			foreach (var value in current)
			{
				result.Add(value.Replace(ValueName.InitialValueTag, String.Empty));
			}

			return result;
		}

		/// <summary>
		/// A null value yields an empty result. Text is trimmed and kept as a single plain value
		/// unless it parses as a dictionary; arrays and objects are flattened directly.
		/// </summary>
		private static NvProperty Convert(JsonVal source, string name)
		{
			var result = new NvProperty();

			if (source.GetValue() == null)
				return result;

			if (source.Type == JsonValueType.Text)
			{
				var value = MaapiConversionHelper.GetTrimmedValue(source);

				if (TryParse(value, out var val))
				{
					ConvertProperty(name, null, val, result);
				}
				else
				{
					result.Values.Add(value ?? string.Empty);
				}
			}
			else
			{
				ConvertProperty(name, null, source, result);
			}

			return result;
		}

		/// <summary>
		/// Only text starting with one of the two literal prefixes is parsed. Parse errors and
		/// arrays with more than one element return false, so the caller keeps the text as a plain
		/// value; an empty or single-element array counts as success.
		/// </summary>
		private static bool TryParse(string value, out JsonVal result)
		{
			result = null;

			if (!value.StartsWith("System.Collections.Generic.Dictionary`2") &&
				!value.StartsWith("[Value, System.Collections.Generic.Dictionary`2"))
			{
				return false;
			}

			try
			{
				result = JsonDeserializer.DeserializeValue(value);

				if (result.Type == JsonValueType.Array && result.GetValues().Count() > 1)
				{
					return false;
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Recursive flattening. The alias is always the immediate parent's name, not a full path:
		/// under name N, {a:{b:"x"}} yields b with alias a, and N is not recorded. Value types
		/// other than text, array and object add nothing.
		/// </summary>
		private static void ConvertProperty(string name, string alias, JsonVal source, NvProperty obj)
		{
			if (source == null || source.Type == JsonValueType.Text)
			{
				MaapiProperty mp;
				if (alias != null)
				{
					mp = new MaapiAliasProperty { Alias = alias, Name = name };
				}
				else
				{
					mp = new MaapiProperty { Name = name };
				}

				// Null sources or null text become an empty string, so each text leaf records
				// exactly one value.
				mp.CurrentValue.Add(source?.GetValue() == null ? string.Empty : MaapiConversionHelper.GetTrimmedValue(source));

				obj.Properties.Add(mp);

				return;
			}

			if (source.Type == JsonValueType.Array)
			{
				var values = source.GetValues();

				if (values.Any())
				{
					foreach (var v in values)
					{
						ConvertProperty(name, alias, v, obj);
					}
				}
				else
				{
					// An empty array still records the name, with a single empty value.
					ConvertProperty(name, alias, null, obj);
				}
			}

			else if (source.Type == JsonValueType.Object)
			{
				foreach (var prop in source.GetNodeValue().Properties)
				{
					ConvertProperty(prop.Key, name, prop.Value, obj);
				}
			}
		}

		/// <summary>
		/// Every object-valued field of initiatedBy is treated as an actor. All of them write into
		/// the same ev.Actor, so fields from a later actor overwrite those from an earlier one.
		/// </summary>
		private static void ConvertInitiatedBy(MaapiAzureAdEvent ev, JsonNode node)
		{
			if (!node.Properties.TryGetValue(PropertyName.InitiatedBy, out var initiatedBy))
				return;

			foreach (var prop in initiatedBy.GetNodeValue().Properties)
			{
				var actorNode = prop.Value.GetNodeValue();
				if (actorNode != null)
				{
					ConvertActor(ev, actorNode);
				}
			}
		}

		private static void ConvertActor(MaapiAzureAdEvent ev, JsonNode node)
		{
			foreach (var prop in node.Properties)
			{
				if (prop.Key.EqualsOrdinalIgnoreCase(PropertyName.Id) ||
					prop.Key.EqualsOrdinalIgnoreCase(PropertyName.ServicePrincipalId))
				{
					var id = prop.Value.GetValue();
					// Unlike target ids, a non-empty id that is not a GUID is not kept as text:
					// the Guid constructor throws and the payload conversion fails.
					ev.Actor.Guid = id == null || id.EqualsOrdinalIgnoreCase(ValueName.Empty) ? Guid.Empty : new Guid(id);
				}
				else if (prop.Key.EqualsOrdinalIgnoreCase(PropertyName.DisplayName))
				{
					ev.Actor.Name = prop.Value.GetValue();
				}
				else if (prop.Key.EqualsOrdinalIgnoreCase(PropertyName.UserPrincipalName))
				{
					ev.Actor.PrincipalName = prop.Value.GetValue();
				}
				else if (prop.Key.EqualsOrdinalIgnoreCase(PropertyName.ServicePrincipalName))
				{
					ev.Actor.Spn = prop.Value.GetValue();
				}
				else if (prop.Key.EqualsOrdinalIgnoreCase(PropertyName.PrincipalName))
				{
					// UserPrincipalName and PrincipalName both fill PrincipalName; whichever comes
					// later in the object wins.
					ev.Actor.PrincipalName = prop.Value.GetValue();
				}
				else
				{
					var actorProp = new MaapiProperty() { Name = prop.Key };
					actorProp.CurrentValue.Add(prop.Value.GetValue());
					ev.Properties.Add(actorProp);
				}
			}
		}

		/// <summary>
		/// Entries in modifiedProperties that are not object nodes are skipped.
		/// </summary>
		private static List<MaapiProperty> ConvertModifiedProperties(JsonNode node)
		{
			var result = new List<MaapiProperty>();

			if (!node.Properties.TryGetValue(PropertyName.ModifiedProperties, out var values))
				return result;

			foreach (var value in values.GetValues())
			{
				var modifiedPropertyNode = value.GetNodeValue();
				if (modifiedPropertyNode != null)
				{
					result.AddRange(ConvertModifiedProperty(modifiedPropertyNode));
				}
			}

			return result;
		}

		/// <summary>
		/// Holds the result of converting one old or new value: Values receives plain text, and
		/// Properties receives sub-properties flattened from dictionary or structured values.
		/// </summary>
		private sealed class NvProperty
		{
			private readonly Collection<string> values = new Collection<string>();

			private readonly Collection<MaapiProperty> properties = new Collection<MaapiProperty>();

			public Collection<string> Values
			{
				get { return values; }
			}

			public Collection<MaapiProperty> Properties
			{
				get { return properties; }
			}
		}
	}
}
