/*
 * Matches audit-log events (AALResult._Event) to AD changes whose "who" is bad, and stamps each
 * matched change with the event that made it. For each event, UpdateWhoByAAL builds a map from
 * lowercase text keys to events; keys are built from the object path, cmdlet:property and,
 * optionally, old and new values, and the map ignores case. UpdateWhoOfADChanges then walks every
 * AD change and rebuilds candidate keys from the AD side: at object level for Added and Removed
 * changes, and per property detail for other change types. When several events share a key, one is
 * picked by comparing run dates with the change's time; the change is flagged as referenced and
 * the event leaves the unmatched list. A ShareChangeProcessor built with this instance supplies
 * the ignore lists and finishes by applying unmatched entries and ellipsis events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Common.Services;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.ADA.AuditDataModel;
using System.Text;
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.Common.AAL
{
	/// <summary>
	/// Holds one list of AD changes and stamps them from audit events, which are passed one at a
	/// time to UpdateWhoByAAL.
	/// </summary>
	public class AALWhoUpdater 
	{
		/// <summary>
		/// The AD changes to stamp, stored as given, so updates to their elements are seen by the
		/// caller. A null or empty list makes UpdateWhoByAAL return before any matching.
		/// </summary>
		private readonly List<ADChangeElem> _adchanges;
		/// <summary>
		/// Used to build a default properties processor and passed on to
		/// AdSddlConverter.BuildAccessDifference.
		/// </summary>
		private readonly string _DNS_name;
		/// <summary>
		/// Source of the AD/AAL mapping tables: allowed objects, allowed props, AD keys and the
		/// per-type property lists.
		/// </summary>
		private readonly AALToADPropertiesProcessor _aalPropertiesProcessor;
		/// <summary>
		/// Maps lowercase cmdlet:property keys to a format string, read once in the constructor.
		/// GetConvertedValues uses the format to decide which value conversions to key on.
		/// </summary>
		private readonly Dictionary<string, string> _allowedAALProps;
        /// <summary>
        /// Ignore lists, event-driven checks and the final application of unmatched and ellipsis
        /// events are delegated to this processor.
        /// </summary>
        private readonly ShareChangeProcessor _aalMatcher;
        /// <summary>
        /// Reset to a one-element list holding the current event on each UpdateWhoByAAL call.
        /// AddUnmatched removes the event once an AD change claims it, so afterwards the list holds
        /// the event only if nothing matched.
        /// </summary>
        private List<AALResult._Event> _unmatchedAalEvents;

        /// <summary>
        /// A null aalPropertiesProcessor is replaced by one built from DNS_name. The processor must
        /// be assigned before the allowed-props table is read. The matcher is created last because
        /// it receives this instance with the other fields already set, and LoadIgnoreLists must
        /// run before IsIgnored or IsIgnoredFor are used.
        /// </summary>
        public AALWhoUpdater(List<ADChangeElem> adchanges, string DNS_name, AALToADPropertiesProcessor aalPropertiesProcessor)
        {
			Trace.TraceInformation("AALWhoUpdater");
			_DNS_name = DNS_name;
            _adchanges = adchanges;
			if (adchanges == null)
			{
				Trace.TraceInformation("AALWhoUpdater - adchanges==null");
			}

			Trace.TraceInformation("AALWhoUpdater - aalPropertiesProcessor==null " + (aalPropertiesProcessor == null).ToString());
			if (aalPropertiesProcessor == null)
			{

				_aalPropertiesProcessor = new AALToADPropertiesProcessor(DNS_name);
			}
			else
			{
				_aalPropertiesProcessor = aalPropertiesProcessor;
			}
			_allowedAALProps = _aalPropertiesProcessor.GetListOfAALPropsPrefixesFromADAndAALMapper();
			Trace.TraceInformation("AALWhoUpdater - _allowedAALProps.Count " + _allowedAALProps.Count);

			_aalMatcher = new ShareChangeProcessor(this);
            _aalMatcher.LoadIgnoreLists();
        }

		/// <summary>
		/// Static translator shared by all instances, used by GetConvertedValues when a property's
		/// format calls for path conversion.
		/// </summary>
		private static readonly DnToEllavanPathNameTranslator CRDN_EllavanPath_translator = new DnToEllavanPathNameTranslator();


        /// <summary>
        /// Returns the stored list itself, not a copy.
        /// </summary>
        public List<ADChangeElem> GetAllADChanges()
		{
			return _adchanges;
		}

		/// <summary>
		/// Wraps the current list in a read-only view that follows later changes to it. Before the
		/// first UpdateWhoByAAL call the list is null, and the ReadOnlyCollection constructor
		/// throws ArgumentNullException.
		/// </summary>
		public ReadOnlyCollection<AALResult._Event> UnmatchedAalEvents
		{
			get { return new ReadOnlyCollection<AALResult._Event>(_unmatchedAalEvents); }
		}

		/// <summary>
		/// Removes the event from the unmatched list; it is called once an event has been chosen as
		/// the author of an AD change. Removing an event that is not in the list does nothing.
		/// </summary>
		public void AddUnmatched(AALResult._Event aalEvent)
		{
			_unmatchedAalEvents.Remove(aalEvent);
		}
		/// <summary>
		/// Indexes one audit event under every key an AD change might later rebuild, then runs the
		/// AD-side matching. Object-level cmdlets are keyed once and return early. Other events get
		/// keys per modified property and per selected cmdlet parameter.
		/// </summary>
		public void UpdateWhoByAAL(AALResult._Event ev)
		{
			// Seeded with the event before the null checks, so an early return leaves the event as
			// the only unmatched entry.
			_unmatchedAalEvents = new List<AALResult._Event>(new[] { ev });

			Trace.TraceInformation("UpdateWhoByAAL - entered");

			if (_adchanges == null)
			{
				Trace.TraceInformation("UpdateWhoByAAL - adchanges==null");
				return;
			}
			if (_adchanges.Count == 0)
			{
				Trace.TraceInformation("UpdateWhoByAAL - adchanges.Count == 0 ");
				return;
			}
			if (ev == null)
			{
				Trace.TraceInformation("UpdateWhoByAAL - ev == null ");
				return;
			}

			// Events whose ignored member property was cut with an ellipsis. They go to
			// ApplyEventsToChanges instead of being treated as unmatched.
			List<AALResult._Event> eventsWithEllipsisInMemberError = new List<AALResult._Event>();
			// Maps each event to the property names the ignore lists rejected. An empty-string
			// entry stands for the whole cmdlet being ignored.
			Dictionary<AALResult._Event, List<string>> unmatched = new Dictionary<AALResult._Event, List<string>>();

			// Keys for the dictionary will be the AALObject+AALProp or AALObject+USN+AALProp or AALProp+() values transmitted to AAL
			Dictionary<string, List<AALResult._Event>> map_aalObjectPathAndProp_to_aalEvents = new Dictionary<string, List<AALResult._Event>>(StringComparer.OrdinalIgnoreCase);


			Trace.TraceInformation("UpdateWhoByAAL - existed params map_aalObjectPathAndProp_to_aalEvents.Count " + map_aalObjectPathAndProp_to_aalEvents.Count);

			// Lowercase cmdlet names allowed at object level.
			Dictionary<string, int> allowedAALObjects = _aalPropertiesProcessor.GetListOfAALObjectsFromADAndAALMapper();
			Trace.TraceInformation("UpdateWhoByAAL - allowedAALObjects.Count " + allowedAALObjects.Count);

			// Lowercase cmdlet:property keys allowed at property level.
			Dictionary<string, int> allowedAALProps = _aalPropertiesProcessor.GetListOfAALPropsFromADAndAALMapper();
			Trace.TraceInformation("UpdateWhoByAAL - allowedAALProps.Count " + allowedAALProps.Count);

			// Object path in the form the AD-side keys use. Canonical names are converted with
			// ConvertAALObjectNameToADCRPath; any other format is used as is.
			string objectModifiedConverted = ev.ObjectModified;
            if (ev.FormatMO(true) == FormatModifiedObject.Canonical)
			{
				objectModifiedConverted = ev.ConvertAALObjectNameToADCRPath();
			}

			// An ignored cmdlet is only recorded as unmatched. Processing continues, so its
			// properties can still produce keys.
			if (_aalMatcher.IsIgnored(ev.Cmdlet))
			{
				if (!unmatched.ContainsKey(ev))
				{
					unmatched.Add(ev, new List<string>());
				}
				unmatched[ev].Add(string.Empty);
				Trace.TraceInformation("Unknown cmdlet:" + ev.Cmdlet);
			}


			#region Get AALObjects
			// Cmdlets starting with either of two prefixes are keyed at object level, except two
			// named ones, which fall through to property processing.
			if (ev.Cmdlet.StartsWith(ResourceStrings.GetString(-1403018511)) || ev.Cmdlet.StartsWith(ResourceStrings.GetString(-1403018620)))
			{
				if (ev.Cmdlet != ResourceStrings.GetString(-1403018602) && ev.Cmdlet != ResourceStrings.GetString(-1403018573))
				{
					// An object-level cmdlet missing from the allowed list returns without calling
					// UpdateWhoOfADChanges, so no AD change is touched for this event.
					if (!allowedAALObjects.ContainsKey(ev.Cmdlet.ToLower()))
					{
						return;
					}

					// Get_AALObjType yields ChangeType.Removed or Added as text. This matches
					// adChange.ctChangeType.ToString() in the first pass of
					// ProcessWhoByEventDepthOfADObj, where the mapped AAL prop takes the cmdlet's
					// place.
					string objType = Get_AALObjType(ev.Cmdlet);

					// key: <objectPath> + AALObjType + <cmdlet>
					string k_cmdlet = objectModifiedConverted + ResourceStrings.GetString(-1403018663) + objType + ResourceStrings.GetString(-1403018663) + ev.Cmdlet;
					// Lowercased so it matches the AD-side keys, which are lowercased as well.
					k_cmdlet = k_cmdlet.ToLower();
					Trace.TraceInformation("UpdateWhoByAAL - Get_AALObjType " + k_cmdlet);
					if (!map_aalObjectPathAndProp_to_aalEvents.ContainsKey(k_cmdlet))
					{
						map_aalObjectPathAndProp_to_aalEvents[k_cmdlet] = new List<AALResult._Event>();
					}
					map_aalObjectPathAndProp_to_aalEvents[k_cmdlet].Add(ev);

					// The early return skips the property and parameter loops for object-level
					// cmdlets.
					UpdateWhoOfADChanges(map_aalObjectPathAndProp_to_aalEvents, unmatched, eventsWithEllipsisInMemberError);
					return;
				}
			}
			#endregion

			// Each modified property is checked against the ignore list and, if allowed, keyed
			// together with its values.
			foreach (AALResult._Event._ModifiedProperties._Property _property in ev.ModifiedProperties.Properties)
			{
				string detailPropName = _property.Name;
				string logCmdletAndProp = ev.Cmdlet + ":" + detailPropName;

				#region Unmatchted
				// Ignored properties are recorded but still fall through to the keying below. The
				// exception is one cmdlet/property pair whose value was cut with an ellipsis: it
				// goes to the ellipsis list and skips keying.
				if (_aalMatcher.IsIgnoredFor(ev.Cmdlet, detailPropName))
				{
					if (ev.Cmdlet.EqualsCaseInsensitive(ResourceStrings.GetString(-1403015972)) &&
						_property.Name.EqualsCaseInsensitive(ResourceStrings.GetString(-1403015990)) &&
						_property.EllipsisApplied)
					{
						eventsWithEllipsisInMemberError.Add(ev);
						continue;
					}
					if (!unmatched.ContainsKey(ev))
					{
						unmatched.Add(ev, new List<string>());
					}
					unmatched[ev].Add(detailPropName);
					Trace.TraceInformation("Unknown cmdlet:" + logCmdletAndProp);
				}
				#endregion

				#region Processing of aal events parameter

				// Only allowed cmdlet:property pairs whose trimmed old and new values differ are
				// keyed, since an unchanged value cannot explain an AD change.
				if (allowedAALProps.ContainsKey(ev.Cmdlet.ToLower() + ":" + detailPropName.ToLower()))
				{
					if ((_property.NewValue.Length > 0 || _property.OldValue.Length > 0))
					{
						if (_property.NewValue.Trim() != _property.OldValue.Trim())
						{
							string oldValue = _property.OldValue;
							string newValue = _property.NewValue;

							// Builds three keys for the same property: raw values without
							// conversion, values converted per the property's formats, and a
							// value-less key used by the detail-level fallback passes.
							Process_SpecificObjectProps(map_aalObjectPathAndProp_to_aalEvents, ev, detailPropName, oldValue, newValue, objectModifiedConverted, ResourceStrings.GetString(-1403018628), false);

							Process_SpecificObjectProps(map_aalObjectPathAndProp_to_aalEvents, ev, detailPropName, oldValue, newValue, objectModifiedConverted, ResourceStrings.GetString(-1403018748));

							Process_SpecificObjectProps(map_aalObjectPathAndProp_to_aalEvents, ev, detailPropName, string.Empty, string.Empty, objectModifiedConverted, ResourceStrings.GetString(-1403018732), false);

							// For this cmdlet/property pair, Process_Values drops entries present
							// on both sides, so only added and removed members are keyed. Example:
							// old [a, b] and new [b, c] become old a and new c.
							if (ev.Cmdlet == ResourceStrings.GetString(-1403018717) && detailPropName == ResourceStrings.GetString(-1403015990))
							{
								oldValue = _property.OldValue;
								newValue = _property.NewValue;

								Process_Values(ref oldValue, ref newValue);

								Process_SpecificObjectProps(map_aalObjectPathAndProp_to_aalEvents, ev, detailPropName, oldValue, newValue, objectModifiedConverted, ResourceStrings.GetString(-1403018303));

							}
							else if (ev.Cmdlet == ResourceStrings.GetString(-1403018602) && detailPropName == ResourceStrings.GetString(-1403015990))
							{
								// For this pair only removed entries matter. The new side is
								// cleared, and the remaining old entries are converted to NT4 form
								// before keying.
								oldValue = _property.OldValue;
								newValue = _property.NewValue;

								Process_Values(ref oldValue, ref newValue);

								newValue = string.Empty;
								oldValue = AALNameTranslator.ConvertAalName_ToNT4(oldValue, ev);

								Process_SpecificObjectProps(map_aalObjectPathAndProp_to_aalEvents, ev, detailPropName, oldValue, newValue, objectModifiedConverted, ResourceStrings.GetString(-1403018244));

							}
							else if (ev.Cmdlet == ResourceStrings.GetString(-1403015972) && detailPropName == ResourceStrings.GetString(-1403015990) && !_property.EllipsisApplied)
							{
								// Member lists that were not truncated are split into single
								// values. Each added value gets its own key with an empty old
								// side.
								newValue = _property.NewValue;
								string[] unMultival = AALNameTranslator.DeMultival(newValue);
								for (int i = 0; i < unMultival.Length; i++)
								{
									string real_newValue = unMultival[i];
									Process_SpecificObjectProps(
										map_aalObjectPathAndProp_to_aalEvents, ev, detailPropName, string.Empty, @real_newValue,
										objectModifiedConverted, ResourceStrings.GetString(-1403018344));
								}

								// Each removed value is keyed twice, as given and in NT4 form,
								// each with an empty new side, so the AD detail can match either
								// spelling.
								oldValue = _property.OldValue;
								unMultival = AALNameTranslator.DeMultival(oldValue);
								for (int i = 0; i < unMultival.Length; i++)
								{
									string real_oldValue = unMultival[i];
									oldValue = real_oldValue;
									Process_SpecificObjectProps(map_aalObjectPathAndProp_to_aalEvents, ev, detailPropName, oldValue, string.Empty, objectModifiedConverted, ResourceStrings.GetString(-1403018318));

									oldValue = AALNameTranslator.ConvertAalName_ToNT4(real_oldValue, ev);
									Process_SpecificObjectProps(map_aalObjectPathAndProp_to_aalEvents, ev, detailPropName, oldValue, string.Empty, objectModifiedConverted, ResourceStrings.GetString(-1403018388));
								}
							}
						}
					}
				}
				#endregion
			}

			#region Processing of cmdlet parameter
			// Cmdlet parameters are keyed for three cmdlet:parameter combinations only; all others
			// are passed over.
			foreach (AALResult._Event._CmdletParameters._Parameter _parameter in ev.CmdletParameters.Parameters)
			{
				string parameterName = _parameter.Name;
				string parameterName_WithCmdLetName = ev.Cmdlet + ":" + parameterName;
				// For these two combinations the new value is the object path, plus a suffix
				// chosen by parameter name, plus the parameter value.
				if (parameterName_WithCmdLetName == ResourceStrings.GetString(-1403018489) || parameterName_WithCmdLetName == ResourceStrings.GetString(-1403018453))
				{
					string oldValue = String.Empty;
					string newValue = objectModifiedConverted;

					if (parameterName == ResourceStrings.GetString(-1403011892))
					{
						newValue += ResourceStrings.GetString(-1403011904);
					}
					else if (parameterName == ResourceStrings.GetString(-1403011885))
					{
						newValue += ResourceStrings.GetString(-1403011866);
					}

					Process_SpecificObjectProps(map_aalObjectPathAndProp_to_aalEvents, ev, parameterName, oldValue, newValue + _parameter.Value, objectModifiedConverted, ResourceStrings.GetString(-1403011853));

					// Account parses the parameter value; only a SAM-form account adds a second
					// key with the bare user name.
					Account _acc = new Account(_parameter.Value);
					if (_acc.Format == AccountFormat.Sam)
					{
						Process_SpecificObjectProps(
							map_aalObjectPathAndProp_to_aalEvents, ev, parameterName, oldValue, @newValue + _acc.UserName, objectModifiedConverted, ResourceStrings.GetString(-1403011853));
					}

					// Value-less key, matched by the detail-level fallback passes.
					Process_SpecificObjectProps(
						map_aalObjectPathAndProp_to_aalEvents, ev, parameterName, string.Empty, string.Empty, 
						objectModifiedConverted, ResourceStrings.GetString(-1403011948), false);

				}
				else if (parameterName_WithCmdLetName == ResourceStrings.GetString(-1403011920))
				{
					string oldValue = string.Empty;
					// The third combination converts the parameter value to NT4 form. The composed
					// value goes in the old-value argument and the empty string in the new-value
					// argument, so the key carries the value before the old/new separator.
					string newValue = AALNameTranslator.ConvertAalName_ToNT4(_parameter.Value, ev);
					string base_newValue = objectModifiedConverted + ResourceStrings.GetString(-1403011866);
					Process_SpecificObjectProps(
						map_aalObjectPathAndProp_to_aalEvents, ev, parameterName, base_newValue + newValue, oldValue, 
						objectModifiedConverted, ResourceStrings.GetString(-1403012013));

					Account _acc = new Account(_parameter.Value);
					if (_acc.Format == AccountFormat.Sam)
					{
						Process_SpecificObjectProps(
							map_aalObjectPathAndProp_to_aalEvents, ev, parameterName, base_newValue + _acc.UserName, oldValue, 
							objectModifiedConverted, ResourceStrings.GetString(-1403011853));
					}

					Process_SpecificObjectProps(
						map_aalObjectPathAndProp_to_aalEvents, ev, parameterName, string.Empty, string.Empty,
						objectModifiedConverted, ResourceStrings.GetString(-1403011981), false);

				}
			}
			#endregion

			// Runs matching over every AD change, using the keys collected for this event.
			UpdateWhoOfADChanges(map_aalObjectPathAndProp_to_aalEvents, unmatched, eventsWithEllipsisInMemberError);
        }

		/// <summary>
		/// Stamps each AD change whose who is bad and collects the event-driven ones for deletion.
		/// It then lets the matcher apply unmatched properties and the deletions, and finally the
		/// ellipsis events. Matching finishes before ApplyPropertyUpdates, so the deletion list is
		/// complete when it is passed.
		/// </summary>
		private void UpdateWhoOfADChanges(Dictionary<string, List<AALResult._Event>> map_aalObjectPathAndProp_to_aalEvents,
		                                  Dictionary<AALResult._Event, List<string>> unmatched,
		                                  List<AALResult._Event> eventsWithEllipsisInMemberError)
		{
			// Get AD Objects
			List<ADChangeElem> adElemsToDelete = new List<ADChangeElem>();
			foreach (ADChangeElem adChange in _adchanges)
			{
				TraceHelper.TraceVerbose("adChange.strObjectPath {0}", adChange.strObjectPath);
				// Changes whose who is already good are skipped entirely.
				if (AALWhoUpdaterServices.ADElemContainsBadWho(adChange))
				{

					// Event-driven changes are still matched before being queued; the deletion
					// itself happens in ApplyPropertyUpdates.
					if (_aalMatcher.IsEventDriven(adChange))
					{
						TraceHelper.TraceVerbose("adChange.strObjectPath - deleted {0}", adChange.strObjectPath);
						adElemsToDelete.Add(adChange);
					}
					ApplyAALWhoToObjAndPropsByEvent(adChange, map_aalObjectPathAndProp_to_aalEvents);
				}
			}

			Trace.TraceInformation("Those aalEvents have not match witn any ADObj and ADObjDetails:");
            _aalMatcher.ApplyPropertyUpdates(unmatched, adElemsToDelete);
            Trace.TraceInformation("Removal adChanges done by event changes");

			// Ellipsis events are applied last, after matches and deletions are settled.
			_aalMatcher.ApplyEventsToChanges(_adchanges, eventsWithEllipsisInMemberError);
		}

		/// <summary>
		/// Maps a cmdlet prefix to a change-type name: one prefix gives Removed, another gives
		/// Added, and anything else gives a fixed resource string. The Removed test runs first, so
		/// a cmdlet matching both prefixes yields Removed.
		/// </summary>
		private string Get_AALObjType(string cmdlet)
		{
			if (cmdlet.StartsWith(ResourceStrings.GetString(-1403011761)))
			{
				return ChangeType.Removed.ToString();
			}
			if (cmdlet.StartsWith(ResourceStrings.GetString(-1403011776)))
			{
				return ChangeType.Added.ToString();
			}
			return ResourceStrings.GetString(-1403011754);
		}

		/// <summary>
		/// Overload that keys by converted values.
		/// </summary>
		private void Process_SpecificObjectProps(Dictionary<string, List<AALResult._Event>> map_aalObjectPathAndProp_to_aalEvents, AALResult._Event ev,
		                                         string propName, string oldValue, string newValue, string objectPath, string entryKind)
		{
			Process_SpecificObjectProps(map_aalObjectPathAndProp_to_aalEvents, ev, propName, oldValue, newValue, objectPath, entryKind, true);
		}

		/// <summary>
		/// Keys an event under object path plus cmdlet:property, adding old and new values when
		/// either is non-empty. With by_value set, GetConvertedValues may yield up to three pairs.
		/// With none, or with by_value false, the raw pair is used. Both values are sorted with
		/// SortMultival, so the order of multi-value entries does not change the key.
		/// </summary>
		private void Process_SpecificObjectProps(Dictionary<string, List<AALResult._Event>> map_aalObjectPathAndProp_to_aalEvents, AALResult._Event ev,
		                                         string propName, string oldValue, string newValue, string objectPath, string entryKind, bool by_value)
		{
			string cmdletAndProp = ev.Cmdlet + ":" + propName;
			// Both values empty gives a value-less key, the form that detail-level passes 2 and 3
			// look up.
			if (oldValue.Length == 0 && newValue.Length == 0)
			{
				string key = objectPath + ResourceStrings.GetString(-1403011736) + cmdletAndProp;
				AddEventByKey(key, map_aalObjectPathAndProp_to_aalEvents, ev, entryKind);
				return;
			}

			List<NamePair> values = new List<NamePair>();
			if (by_value)
			{
				values = GetConvertedValues(ev, cmdletAndProp, oldValue, newValue);
			}
			// An empty list means no conversion applied (or by_value was false), so the raw pair
			// is keyed instead.
			if (values.Count == 0)
			{
				values.Add(new NamePair(oldValue, newValue));
			}

			foreach (NamePair pair in values)
			{
				oldValue = pair.First;
				newValue = pair.Second;
				oldValue = SortMultival(oldValue);
				newValue = SortMultival(newValue);
				// Key layout: object path, separator, cmdlet:property, separator, old value,
				// separator, new value. AddEventByKey lowercases it.
				string key = objectPath + ResourceStrings.GetString(-1403011736) + cmdletAndProp + ResourceStrings.GetString(-1403011743) + oldValue + ResourceStrings.GetString(-1403011719) + newValue;
				AddEventByKey(key, map_aalObjectPathAndProp_to_aalEvents, ev, entryKind);
			}
		}

		/// <summary>
		/// Lowercases the key and appends the event to its list, creating the list on first use.
		/// The same event may be appended several times under one key when different conversions
		/// yield equal values.
		/// </summary>
		private void AddEventByKey(string key, Dictionary<string, List<AALResult._Event>> map_aalObjectPathAndProp_to_aalEvents, AALResult._Event ev, string entryKind)
		{
			key = key.ToLower();
			Trace.TraceInformation(entryKind + ResourceStrings.GetString(-1403011825) + key);
			if (!map_aalObjectPathAndProp_to_aalEvents.ContainsKey(key))
			{
				map_aalObjectPathAndProp_to_aalEvents[key] = new List<AALResult._Event>();
			}
			map_aalObjectPathAndProp_to_aalEvents[key].Add(ev);
		}

		/// <summary>
		/// Returns the value pairs to key on for a cmdlet:property. Unknown properties give an
		/// empty list, so the caller falls back to the raw pair. The format may select the raw
		/// pair, a DN-converted pair and a path-translated pair. The first two are substring tests
		/// and can both apply; the third needs the whole format string to match. Empty values are
		/// never converted.
		/// </summary>
		private List<NamePair> GetConvertedValues(AALResult._Event ev, string cmdletAndProp, string oldValue, string newValue)
		{
			List<NamePair> result = new List<NamePair>();
			if (!_allowedAALProps.ContainsKey(cmdletAndProp.ToLower()))
			{
				Trace.TraceInformation(string.Concat(ResourceStrings.GetString(-1403011817), cmdletAndProp));
				return result;
			}

			string formats = _allowedAALProps[cmdletAndProp.ToLower()].ToLower();
			if (formats.Contains(ResourceStrings.GetString(-1403011387)))
			{
				result.Add(new NamePair(oldValue, newValue));
			}
			if (formats.Contains(ResourceStrings.GetString(-1403011369).ToLower()))
			{
				if (oldValue.Length > 0)
				{
					oldValue = AALNameTranslator.ConvertAalName_ToDN(oldValue, ev);
				}
				if (newValue.Length > 0)
				{
					newValue = AALNameTranslator.ConvertAalName_ToDN(newValue, ev);
				}
				result.Add(new NamePair(oldValue, newValue));
			}
			if (formats.Equals(ResourceStrings.GetString(-1403011352), StringComparison.OrdinalIgnoreCase))
			{
				if (oldValue.Length > 0)
				{
					oldValue = CRDN_EllavanPath_translator.ConvertName(oldValue);
				}
				if (newValue.Length > 0)
				{
					newValue = CRDN_EllavanPath_translator.ConvertName(newValue);
				}
				result.Add(new NamePair(oldValue, newValue));
			}
			if (result.Count == 0)
			{
				Trace.TraceInformation(ResourceStrings.GetString(-1403011331));
			}
			return result;
		}


		/// <summary>
		/// setup new AAL whoChanged value to ADObj or to ADObj details
		/// </summary>
		/// <param name="adChange"></param>
		/// <param name="map_aalObjPathAndPropName_to_AALEvent"></param>
		private void ApplyAALWhoToObjAndPropsByEvent(ADChangeElem adChange, Dictionary<string, List<AALResult._Event>> map_aalObjPathAndPropName_to_AALEvent)
		{
			// Added and Removed changes are matched at object level by change type; any other
			// change type is matched per property detail.
			if (adChange.ctChangeType == ChangeType.Added || adChange.ctChangeType == ChangeType.Removed)
			{
				ProcessWhoByEventDepthOfADObj(adChange, map_aalObjPathAndPropName_to_AALEvent);
			}
			else
			{
				ProcessWhoByEventDepthOfADObjDetails(adChange, map_aalObjPathAndPropName_to_AALEvent);
			}

		}

		/// <summary>
		/// setup new AAL whoChanged value to adChange elements
		/// </summary>
		/// <param name="adChange"></param>
		/// <param name="map_aalObjectPathAndProp_to_aalEvents"></param>
		private void ProcessWhoByEventDepthOfADObj(ADChangeElem adChange,
		                                           Dictionary<string, List<AALResult._Event>>
			                                           map_aalObjectPathAndProp_to_aalEvents)
		{
			Trace.TraceInformation("Object Level - IN");

			// Object types missing from the AD keys table are only logged. The loop keeps the last
			// key of hWhoChanged for the message.
			if (!Is_aalObjTypeSupported(adChange.strObjectType))
			{
				string aalObjectPathAndProp_to_aalEventsFirstKeys = string.Empty;
				foreach (var key in adChange.hWhoChanged.Keys)
				{
					aalObjectPathAndProp_to_aalEventsFirstKeys = (string)key;
				}
				Trace.TraceWarning("Object Level is not suported. adObj.Type = {0}:  adObj.Path = {1} adObj.Key1 = {2}",
				                   adChange.strObjectType, adChange.strObjectPath,
				                   aalObjectPathAndProp_to_aalEventsFirstKeys);
				Trace.TraceInformation("Object out");
				return;
			}

			Dictionary<ADChangeElem, List<AALResult._Event>> map_AD_Object_to_aalEventPerProp = new Dictionary<ADChangeElem, List<AALResult._Event>>();
			if (AALWhoUpdaterServices.ADElemContainsBadWho(adChange))
			{
				GetDebugInfo_ByAALEvent(adChange, null);

				List<string> adProps = new List<string>();

				String adObjName = adChange.strObjectType;
				// AAL props mapped to this object type. For Added and Removed changes these take
				// the cmdlet's place in the object-level key.
				adProps = _aalPropertiesProcessor.MapADAndAALProps(adObjName);

				map_AD_Object_to_aalEventPerProp[adChange] = new List<AALResult._Event>();

				string debug = string.Empty;

				// Props are tried in order, and the first key found ends the search, so at most
				// one key's events are collected.
				foreach (string prop in adProps)
				{
					bool isFirstOfProps = false;

					// Pass 0 rebuilds the object-level key from path, change type and prop. Pass 1
					// runs only for a renamed object and tries the new path with the value-less
					// key form.
					for (int i = 0; i < 2; i++)
					{
						string k = string.Empty;
						if (i == 0)
						{
							k = adChange.strObjectPath + ResourceStrings.GetString(-1403018663) + adChange.ctChangeType.ToString() + ResourceStrings.GetString(-1403018663) + prop;
							k = k.ToLower();
							debug = debug + "PASS " + i.ToString() + ".k:" + k + Environment.NewLine;
						}
						else if (i == 1 && adChange.strObjectPath_New != adChange.strObjectPath)
						{
							k = adChange.strObjectPath_New + ResourceStrings.GetString(-1403011736) + prop;
							k = k.ToLower();
							debug = debug + "PASS " + i.ToString() + ".k:" + k + Environment.NewLine;
						}

						// An empty key (pass 1 on an object that was not renamed) is never looked
						// up.
						if (k.Length > 0 && map_aalObjectPathAndProp_to_aalEvents.ContainsKey(k))
						{
							map_AD_Object_to_aalEventPerProp[adChange].AddRange(map_aalObjectPathAndProp_to_aalEvents[k]);
							Trace.TraceWarning("Found Object - ObjKey = {0} - PASS {1}", k, i);

							isFirstOfProps = true;
							break;
						}
					}
					if (isFirstOfProps)
					{
						break;
					}
				}

				if (adProps.Count == 0)
				{
					Trace.TraceWarning("PASS 0: no match props for adObj.Type={0}", adObjName);
				}
				else
				{
					if (map_AD_Object_to_aalEventPerProp[adChange].Count == 0)
					{
						Trace.TraceWarning("PASSES: no match : current key set = \r\n{0}", debug);
					}
				}

				// from existed events select one closest of list by datetime
				// if no events then  null will be returned
				AALResult._Event _eventOwnerByObj = GetClosestByDatetime_Event(map_AD_Object_to_aalEventPerProp, adChange);
				// The chosen event replaces the other candidates, marks the change as referenced
				// to the audit log and is dropped from the unmatched list.
				if (_eventOwnerByObj != null)
				{
					map_AD_Object_to_aalEventPerProp[adChange].Clear();
					map_AD_Object_to_aalEventPerProp[adChange].Add(_eventOwnerByObj);

					adChange.bIsReferencedToAAL = true;
					Update_Debug_Info_AfterMapAALandADelem(adChange, null, _eventOwnerByObj);

					AddUnmatched(_eventOwnerByObj);
				}

				// After the collapse the list holds at most the chosen event, so its first entry
				// is that event. With no candidates the change is left untouched.
				AALResult._Event _eventOwner_selected = null;
				if (map_AD_Object_to_aalEventPerProp[adChange].Count > 0)
				{
					_eventOwner_selected = map_AD_Object_to_aalEventPerProp[adChange][0];
				}
				if (_eventOwner_selected != null)
				{
					AALWhoUpdaterServices.UpdateWhoADElemAndDetails(adChange, _eventOwner_selected);
				}
				else
				{
					Trace.TraceInformation("Object out with null event");
				}

				Trace.TraceInformation("Object out");
			}
		}

		/// <summary>
		/// setup new AAL whoChanged value to adChange details
		///  
		/// </summary>
		/// <param name="adChange"></param>
		/// <param name="map_aalObjectPathAndProp_to_aalEvents"></param>
		private void ProcessWhoByEventDepthOfADObjDetails(ADChangeElem adChange,
		                                                  Dictionary<string, List<AALResult._Event>>
			                                                  map_aalObjectPathAndProp_to_aalEvents)
		{
			TraceHelper.TraceVerbose("Detail Level - IN");

			Dictionary<ADChangeDetails, List<AALResult._Event>> map_adDetail_to_aalEvent = new Dictionary<ADChangeDetails, List<AALResult._Event>>();

			// Skips the whole change unless some stored key begins with its old or new path,
			// comparing without regard to case.
			if (map_aalObjectPathAndProp_to_aalEvents.Keys.Any(k => k.StartsWith(adChange.strObjectPath, StringComparison.OrdinalIgnoreCase)
			                                                        || k.StartsWith(adChange.strObjectPath_New, StringComparison.OrdinalIgnoreCase)))
			{
				int c = adChange.arrDetails.Count;
				TraceHelper.TraceVerbose("ADDetail iterator. ADObj details count = " + c.ToString());

				foreach (ADChangeDetails detail in adChange.arrDetails)
				{
					TraceHelper.TraceVerbose(ResourceStrings.GetString(-1403012884), detail.strPropName_Full);
					// Details that came from events are not stamped again.
					if (detail.bFromEvent)
					{
						continue;
					}

					string detailPropName = detail.strPropName_Full;

					#region Get ADObjDetails (changes)
					// Only details with a bad who are matched, excluding one property name that is
					// compared in lowercase.
					if (AALWhoUpdaterServices.ADDetailContainsBadWho(detail) &&
						detailPropName.ToLower() != ResourceStrings.GetString(-1403015683))
					{
						string newADObjTypePropName = adChange.strObjectType + ":" + detailPropName;

						// type:property pairs absent from the AD keys table are logged and
						// skipped.
						if (!Is_AdObjTypeSupported(newADObjTypePropName))
						{
							string aalObjectPathAndProp_to_aalEvents_FirstValue = string.Empty;
							foreach (var key in adChange.hWhoChanged.Keys)
								aalObjectPathAndProp_to_aalEvents_FirstValue = (string)key;

							Trace.TraceWarning("Property Level is not suported. adObj.Type = {0}:  adObj.Path = {1} adObj.Value = {2}",
							                   adChange.strObjectType, adChange.strObjectPath,
							                   aalObjectPathAndProp_to_aalEvents_FirstValue, newADObjTypePropName);
							continue;
						}

						GetDebugInfo_ByAALEvent(adChange, detail);

						// AAL props mapped to this AD type:property; each may carry an object-type
						// prefix, which ModifiedPropertyRef parses.
						List<string> aalProps = _aalPropertiesProcessor.MapADAndAALProps(newADObjTypePropName);

						List<ModifiedPropertyRef> normalized_aalProps = new List<ModifiedPropertyRef>();
						map_adDetail_to_aalEvent[detail] = new List<AALResult._Event>();

						string debug = string.Empty;
						foreach (string prop in aalProps)
						{
							ModifiedPropertyRef d = ModifiedPropertyRef.Parse(prop);
							// A prop is kept only when its value-less key exists under the old or
							// new path. These lookups are not lowercased, yet they still hit
							// because the map compares keys ignoring case.
							if (map_aalObjectPathAndProp_to_aalEvents.ContainsKey(adChange.strObjectPath + ResourceStrings.GetString(-1403011736) + d.GetPropertyName()) ||
							    map_aalObjectPathAndProp_to_aalEvents.ContainsKey(adChange.strObjectPath_New + ResourceStrings.GetString(-1403011736) + d.GetPropertyName()))
							{
								normalized_aalProps.Add(d);
							}
						}

						// Each kept prop builds its candidate old/new pairs. The first pair whose
						// key is found ends that prop, but later props may still add events.
						foreach (var p in normalized_aalProps)
						{
							List<NamePair> details = new List<NamePair>();
							Build_AD_OldNewVal_To_AAL_OldNewVal_Mapping(adChange, detail, p, ref details);

							TraceHelper.TraceVerbose("details Count {0}", details.Count);
							foreach (NamePair item in details)
							{
								string k;
								string eachOldVal = item.First;
								string eachNewVal = item.Second;
								TraceHelper.TraceVerbose(ResourceStrings.GetString(-1403013112), eachNewVal, eachOldVal);

								bool is_ADKey_awalible2 = false;
								// Four passes, most specific first: new path with values, old path
								// with values, new path alone, old path alone. The old-path passes
								// run only for a renamed object.
								for (int i = 0; i < 4; i++)
								{
									k = string.Empty;
									if (i == 0)
									{
										k = adChange.strObjectPath_New + ResourceStrings.GetString(-1403011736) + p.GetPropertyName() +
										    ResourceStrings.GetString(-1403011743) + eachOldVal + ResourceStrings.GetString(-1403011719) + eachNewVal;
										k = k.ToLower();
										debug = debug + "PASS " + i.ToString() + ".k:" + k + Environment.NewLine;

									}
									else if (i == 1 && adChange.strObjectPath_New != adChange.strObjectPath)
									{
										k = adChange.strObjectPath + ResourceStrings.GetString(-1403011736) + p.GetPropertyName() +
										    ResourceStrings.GetString(-1403011743) + eachOldVal + ResourceStrings.GetString(-1403011719) + eachNewVal;
										k = k.ToLower();
										debug = debug + "PASS " + i.ToString() + ".k:" + k + Environment.NewLine;

									}
									else if (i == 2)
									{
										k = adChange.strObjectPath_New + ResourceStrings.GetString(-1403011736) + p.GetPropertyName();
										k = k.ToLower();
										debug = debug + "PASS " + i.ToString() + ".k:" + k + Environment.NewLine;

									}
									else if (i == 3 && adChange.strObjectPath_New != adChange.strObjectPath)
									{
										k = adChange.strObjectPath + ResourceStrings.GetString(-1403011736) + p.GetPropertyName();
										k = k.ToLower();
										debug = debug + "PASS " + i.ToString() + ".k:" + k + Environment.NewLine;
									}

									if (k.Length > 0 && map_aalObjectPathAndProp_to_aalEvents.ContainsKey(k))
									{
										map_adDetail_to_aalEvent[detail].AddRange(map_aalObjectPathAndProp_to_aalEvents[k]);
										Trace.TraceWarning(ResourceStrings.GetString(-1403013083), newADObjTypePropName, k, i);

										is_ADKey_awalible2 = true;
										break;
									}
								}
								if (is_ADKey_awalible2)
								{
									break;
								}
							}
						}

						if (aalProps.Count == 0)
						{
							Trace.TraceWarning(
								ResourceStrings.GetString(-1403012624),
								newADObjTypePropName,
								detail.strPropName_Full == ResourceStrings.GetString(-1403012684) ? ResourceStrings.GetString(-1403012773) + Trunc(CharacterEscaper.UnescapeString(detail.strNewValOrigin)) : CharacterEscaper.UnescapeString(detail.strNewValOrigin),
								detail.strPropName_Full == ResourceStrings.GetString(-1403012684) ? ResourceStrings.GetString(-1403012773) + Trunc(CharacterEscaper.UnescapeString(detail.strNewVal)) : CharacterEscaper.UnescapeString(detail.strNewVal));
						}
						else if (map_adDetail_to_aalEvent[detail].Count == 0)
						{
							Trace.TraceWarning(ResourceStrings.GetString(-1403012749), newADObjTypePropName, debug);
						}

						// Several candidates are narrowed to one by date, and the winner is
						// removed from the unmatched list.
						AALResult._Event _eventOwner_selected = GetClosestByDatetime_Event(map_adDetail_to_aalEvent, detail);
						if (_eventOwner_selected != null)
						{
							map_adDetail_to_aalEvent[detail].Clear();

							map_adDetail_to_aalEvent[detail].Add(_eventOwner_selected);

							adChange.bIsReferencedToAAL = true;
							Update_Debug_Info_AfterMapAALandADelem(adChange, detail, _eventOwner_selected);

							AddUnmatched(_eventOwner_selected);
						}
					}
					#endregion
				}

				#region Set WhoChanged for ADElems

				// Every mapped detail that kept an event is stamped; details with an empty list
				// are left as they were.
				foreach (var kvp in map_adDetail_to_aalEvent)
				{
					ADChangeDetails d = kvp.Key;
					AALResult._Event _eventOwner = null;
					if (kvp.Value.Count > 0)
					{
						_eventOwner = kvp.Value[0];
					}

					if (_eventOwner != null)
					{
						AALWhoUpdaterServices.UpdateWhoADDetail(d, _eventOwner);
					}
				}

				// The change itself is stamped from its details only when it is flagged as
				// referenced, whether by this call or earlier.
				if (adChange.bIsReferencedToAAL)
				{
					AALWhoUpdaterServices.UpdateWhoADElemByDetails(adChange);
				}
				else
				{
					Trace.TraceInformation(ResourceStrings.GetString(-1403012387));
				}

				#endregion

				Trace.TraceInformation("Detail Level Out. Removal adChanges done by detail changes");
			}
		}

		/// <summary>
		/// Fills list with the old/new pairs an audit event would have been keyed with for this AD
		/// detail. The defaults are the full old value and the origin new value; three AD
		/// type:property cases use the short values instead.
		/// </summary>
		private void Build_AD_OldNewVal_To_AAL_OldNewVal_Mapping(ADChangeElem adChange, ADChangeDetails detail, ModifiedPropertyRef p, ref List<NamePair> list)
		{
			#region Default combination
			string aalOldVal;
			string aalNewVal;

			string adProp_Full = (adChange.strObjectType + ":" + detail.strPropName_Full).ToLower();

			aalOldVal = detail.strOldVal_Full;
			aalNewVal = detail.strNewValOrigin;
			if (adProp_Full == ResourceStrings.GetString(-1403012440)
			    || (adProp_Full == ResourceStrings.GetString(-1403012426) && detail.strPropName.ToLower() != ResourceStrings.GetString(-1403012515))
			    || (adProp_Full == ResourceStrings.GetString(-1403012506) && detail.strPropName.ToLower() != ResourceStrings.GetString(-1403012515)))
			{
				aalOldVal = detail.strOldVal;
				aalNewVal = detail.strNewVal;
			}

			// Multi-valued case: the two full values go to AdSddlConverter.BuildAccessDifference,
			// which writes back into aalOldVal and aalNewVal. Each resulting entry is cut at its
			// first '(', trimmed, prefixed with the object path and paired with an empty opposite
			// side, so 'abc (x)' gives 'abc'. This branch returns before FormatCombination.
			if (detail.strPropName_Full == ResourceStrings.GetString(-1403012684))
			{
				Trace.TraceInformation("Build_AD_OldNewVal_To_AAL_OldNewVal_Mapping Multival " + adProp_Full);

				aalOldVal = detail.strOldVal_Full;
				aalNewVal = detail.strNewValOrigin;

				AdSddlConverter.BuildAccessDifference(null, _DNS_name, detail.strOldVal_Full, detail.strNewValOrigin, ref aalOldVal, ref aalNewVal, false);


				string[] newDetailsVal = AALNameTranslator.DeMultival(aalNewVal);

				foreach (string individual_detailVal in newDetailsVal)
				{
					int i = individual_detailVal.IndexOf('(');
					if (i == -1)
						i = individual_detailVal.Length;

					NamePair d;
					d = new NamePair(string.Empty, adChange.strObjectPath + ResourceStrings.GetString(-1403012563) + individual_detailVal.Substring(0, i).Trim());
					list.Add(d);

					Trace.TraceInformation("Multival new value: " + d.Second);
				}

				foreach (string each_detailVal in AALNameTranslator.DeMultival(aalOldVal))
				{
					int i = each_detailVal.IndexOf('(');
					if (i == -1)
						i = each_detailVal.Length;

					NamePair d;
					d = new NamePair(adChange.strObjectPath + ResourceStrings.GetString(-1403012563) + each_detailVal.Substring(0, i).Trim(), string.Empty);
					list.Add(d);
					Trace.TraceInformation("Multival old value: " + d.First);
				}
				return;
			}

			// Other cases normalize the pair for the prop's object type and add it as the default
			// candidate.
			FormatCombination(p.GetObjectType(), ref aalOldVal, ref aalNewVal);

			NamePair mapping;
			mapping = new NamePair(aalOldVal, aalNewVal);
			list.Add(mapping);

			#endregion

			#region Special

			// For one property the members are also diffed with Process_Values. Each added or
			// removed member becomes its own pair with an empty opposite side.
			if (detail.strPropName_Full == ResourceStrings.GetString(-1403015683))
			{
				aalOldVal = detail.strOldVal;
				aalNewVal = detail.strNewVal;
				Process_Values(ref aalOldVal, ref aalNewVal);

				foreach (string each_detailVal in AALNameTranslator.DeMultival(aalNewVal))
				{
					string each_aalNewVal = each_detailVal;
					FormatCombination(p.GetObjectType(), ref aalOldVal, ref each_aalNewVal);

					list.Add(new NamePair(string.Empty, each_aalNewVal));
				}
				foreach (string each_detailVal in AALNameTranslator.DeMultival(aalOldVal))
				{
					string each_aalOldVal = each_detailVal;
					FormatCombination(p.GetObjectType(), ref each_aalOldVal, ref aalNewVal);

					list.Add(new NamePair(each_aalOldVal, string.Empty));
				}
			}
			#endregion
		}

		// input parameter may consist of multivals
		// need to match old and new values bwetween them and leave only diff
		private void Process_Values(ref string a, ref string b)
		{
			// Both sides are split on a resource separator, dropping empty entries. Scanning from
			// the end, each new entry cancels one equal old entry, so duplicates cancel one for
			// one: old [x] and new [x, x] leave old empty and new x. The comparison is exact and
			// case-sensitive, and the rest is rejoined with the same separator.
			List<string> a_oldValues = new List<string>(a.Split(new string[] { ResourceStrings.GetString(-1403015303) }, StringSplitOptions.RemoveEmptyEntries));
			List<string> b_newValues = new List<string>(b.Split(new string[] { ResourceStrings.GetString(-1403015303) }, StringSplitOptions.RemoveEmptyEntries));

			for (int j = b_newValues.Count - 1; j >= 0; j--)
			{
				for (int i = a_oldValues.Count - 1; i >= 0; i--)
				{
					if (b_newValues[j] == a_oldValues[i])
					{
						b_newValues.RemoveAt(j);
						a_oldValues.RemoveAt(i);
						break;
					}
				}
			}

			a = String.Join(ResourceStrings.GetString(-1403015303), a_oldValues.ToArray());
			b = String.Join(ResourceStrings.GetString(-1403015303), b_newValues.ToArray());
		}

		/// <summary>
		/// Normalizes a value pair by the lowercase object type from ModifiedPropertyRef, and the
		/// first marker the type contains decides. One marker fills empty sides with a placeholder.
		/// Two markers turn non-empty values into true or false by comparing them to a fixed
		/// string, the second inverted. Four markers replace both sides with fixed strings
		/// regardless of input. An empty type skips all of these, and both sides are then unescaped
		/// and sorted.
		/// </summary>
		private void FormatCombination(string objectType, ref string oldValue, ref string newValue)
		{
			if (objectType.Length > 0)
			{
				if (objectType.Contains(ResourceStrings.GetString(-1403012151).ToLower()))
				{
					if (oldValue.Length == 0)
					{
						oldValue = ResourceStrings.GetString(-1403012140);
					}
					if (newValue.Length == 0)
					{
						newValue = ResourceStrings.GetString(-1403012140);
					}
				}
				else if (objectType.Contains(ResourceStrings.GetString(-1403012120).ToLower()))
				{
					if (oldValue.Length > 0)
					{
						// bool.ToString gives True or False, which lowercasing turns into true or
						// false.
						oldValue = (oldValue == ResourceStrings.GetString(-1403012102)).ToString().ToLower();
					}
					if (newValue.Length > 0)
					{
						newValue = (newValue == ResourceStrings.GetString(-1403012102)).ToString().ToLower();
					}
				}
				else if (objectType.Contains(ResourceStrings.GetString(-1403012110).ToLower()))
				{
					if (oldValue.Length > 0)
					{
						oldValue = (oldValue != ResourceStrings.GetString(-1403012102)).ToString().ToLower();
					}
					if (newValue.Length > 0)
					{
						newValue = (newValue != ResourceStrings.GetString(-1403012102)).ToString().ToLower();
					}
				}
				else if (objectType.Contains(ResourceStrings.GetString(-1403012219).ToLower()))
				{
					oldValue = ResourceStrings.GetString(-1403012186);
					newValue = ResourceStrings.GetString(-1403012283);
				}
				else if (objectType.Contains(ResourceStrings.GetString(-1403012254).ToLower()))
				{
					oldValue = ResourceStrings.GetString(-1403012346);
					newValue = ResourceStrings.GetString(-1403012283);
				}
				else if (objectType.Contains(ResourceStrings.GetString(-1403012312).ToLower()))
				{
					oldValue = ResourceStrings.GetString(-1403013938);
					newValue = ResourceStrings.GetString(-1403013924);
				}
				else if (objectType.Contains(ResourceStrings.GetString(-1403013908).ToLower()))
				{
					oldValue = ResourceStrings.GetString(-1403013899);
					newValue = ResourceStrings.GetString(-1403013924);
				}
			}

			oldValue = CharacterEscaper.UnescapeString(oldValue);
			newValue = CharacterEscaper.UnescapeString(newValue);
			oldValue = SortMultival(oldValue);
			newValue = SortMultival(newValue);
		}

		/// <summary>
		/// Sorts the entries between separators, so the same set in any order yields the same text
		/// on both the event side and the AD side. Empty entries are kept, and an empty string
		/// stays empty. Array.Sort uses the default string comparer.
		/// </summary>
		private string SortMultival(string value)
		{
			string[] values = value.Split(new string[] { ResourceStrings.GetString(-1403015303) }, StringSplitOptions.None);
			Array.Sort(values);
			return string.Join(ResourceStrings.GetString(-1403015303), values);
		}

		/// <summary>
		/// Picks one event by comparing when minus each event's RunDateUTC: the smaller span wins,
		/// and ties keep the earlier event. Spans are signed, so with when at 10:00, events at
		/// 09:58 and 10:05 give 2 and -5 minutes and 10:05 wins. Returns null for an empty list.
		/// The map must contain adChange, and an unparsable date makes Convert.ToDateTime throw.
		/// </summary>
		private AALResult._Event GetClosestByDatetime_Event(Dictionary<ADChangeElem, List<AALResult._Event>> map_AD_Object_to_AalEvents, ADChangeElem adChange)
		{
			AALResult._Event _event_owner = null;
			foreach (AALResult._Event _event in map_AD_Object_to_AalEvents[adChange])
			{
				if (_event_owner == null)
				{
					_event_owner = _event;
					continue;
				}

				DateTime _dateTime1 = Convert.ToDateTime(_event.RunDateUTC).ToUniversalTime();
				DateTime _dateTime2 = Convert.ToDateTime(_event_owner.RunDateUTC).ToUniversalTime();

				DateTime when = adChange.when;
				if (when.Subtract(_dateTime1) < when.Subtract(_dateTime2))
				{
					_event_owner = _event;
				}

			}
			return _event_owner;
		}

		/// <summary>
		/// Same selection for a detail, measured from detail.when.
		/// </summary>
		private AALResult._Event GetClosestByDatetime_Event(Dictionary<ADChangeDetails, List<AALResult._Event>> map_aalObjectPathAndProp_to_aalEvents, ADChangeDetails detail)
		{
			AALResult._Event _event_owner = null;
			foreach (AALResult._Event _event in map_aalObjectPathAndProp_to_aalEvents[detail])
			{
				if (_event_owner == null)
				{
					_event_owner = _event;
					continue;
				}

				DateTime _dateTime1 = Convert.ToDateTime(_event.RunDateUTC).ToUniversalTime();
				DateTime _dateTime2 = Convert.ToDateTime(_event_owner.RunDateUTC).ToUniversalTime();

				DateTime when = detail.when;
				if (when.Subtract(_dateTime1) < when.Subtract(_dateTime2))
				{
					_event_owner = _event;
				}
			}
			return _event_owner;
		}

		/// <summary>
		/// Logs the object, and for a detail its property and values, before a match is attempted.
		/// </summary>
		private void GetDebugInfo_ByAALEvent(ADChangeElem adChange, ADChangeDetails mainDetail)
		{
			string logInfoNotFound = adChange.strObjectPath + " : " + adChange.strObjectType + " : hashListEntry : ";

			if (mainDetail != null)
			{
				Trace.TraceInformation("DETAIL LEVEL - IN. ADDetail = " + mainDetail.strPropName);

				logInfoNotFound = logInfoNotFound + ":" + Get_ADProps(mainDetail);
			}

			Trace.TraceInformation("LOOK FOR A MATCH : Object key = " + logInfoNotFound.ToLower());
		}

		/// <summary>
		/// Builds a log text of the detail's values; for the multi-valued property each value is
		/// cut to 20 characters. If unescaping throws, the exception message and the raw values are
		/// logged instead.
		/// </summary>
		private string Get_ADProps(ADChangeDetails d)
		{
			string result = d.strPropName_Full;
			try
			{
				if (d.strPropName_Full != ResourceStrings.GetString(-1403012684))
				{
					result = result + ResourceStrings.GetString(-1403011743) + CharacterEscaper.UnescapeString(d.strOldVal) + ResourceStrings.GetString(-1403011719) + CharacterEscaper.UnescapeString(d.strNewVal) + ResourceStrings.GetString(-1403014057) + CharacterEscaper.UnescapeString(d.strOldVal_Full) + ResourceStrings.GetString(-1403011719) + CharacterEscaper.UnescapeString(d.strNewValOrigin) + ResourceStrings.GetString(-1403014022);
				}
				else
				{
					result = result + ResourceStrings.GetString(-1403014030) + Trunc(CharacterEscaper.UnescapeString(d.strOldVal)) + ResourceStrings.GetString(-1403014101) + Trunc(CharacterEscaper.UnescapeString(d.strNewVal)) + ResourceStrings.GetString(-1403013666) + Trunc(CharacterEscaper.UnescapeString(d.strOldVal_Full)) + ResourceStrings.GetString(-1403014101) + Trunc(CharacterEscaper.UnescapeString(d.strNewValOrigin)) + ResourceStrings.GetString(-1403014022);
				}
			}
			catch (Exception ex)
			{
				result = result + ResourceStrings.GetString(-1403013758) + ex.Message + ResourceStrings.GetString(-1403013722);
				if (d.strPropName_Full != ResourceStrings.GetString(-1403012684))
				{
					result = result + ResourceStrings.GetString(-1403011743) + d.strOldVal + ResourceStrings.GetString(-1403011719) + d.strNewVal + ResourceStrings.GetString(-1403014057) + d.strOldVal_Full + ResourceStrings.GetString(-1403011719) + d.strNewValOrigin + ResourceStrings.GetString(-1403014022);
				}
				else
				{
					result = result + ResourceStrings.GetString(-1403014030) + d.strOldVal + ResourceStrings.GetString(-1403014101) + d.strNewVal + ResourceStrings.GetString(-1403013666) + d.strOldVal_Full + ResourceStrings.GetString(-1403014101) + d.strNewValOrigin + ResourceStrings.GetString(-1403014022);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the first 20 characters of s, or all of s when shorter: a 25-character string
		/// gives 20 characters, and 'abc' gives 'abc'.
		/// </summary>
		private string Trunc(String s)
		{
			int length = s.Length < 20 ? s.Length : 20;

			return s.Substring(0, length);
		}

		/// <summary>
		/// Logs which AD element or detail was matched, along with the event's object, cmdlet and
		/// run date.
		/// </summary>
		private void Update_Debug_Info_AfterMapAALandADelem(ADChangeElem adChange, ADChangeDetails detail, AALResult._Event _eventOwner)
		{
			string logInfoFull = adChange.strObjectPath + ResourceStrings.GetString(-1403011736) + adChange.strObjectType;

			if (detail != null)
			{
				logInfoFull = logInfoFull + ":" + detail.strPropName_Full + ResourceStrings.GetString(-1403011743) + CharacterEscaper.UnescapeString(detail.strOldVal_Full) + ResourceStrings.GetString(-1403011719) + CharacterEscaper.UnescapeString(detail.strNewValOrigin);
			}

			Trace.TraceInformation("AAL match this elem: " + logInfoFull);

			string logInfoFullAAL = _eventOwner.ObjectModified + ResourceStrings.GetString(-1403011736) + _eventOwner.Cmdlet + " : modified by whoChanged: " + _eventOwner.RunDateUTC;
			Trace.TraceInformation("Match with key: " + logInfoFullAAL);
		}

        /// <summary>
        /// True when the lowercased object type is a key of the AD keys table, which is read again
        /// on every call.
        /// </summary>
        private bool Is_aalObjTypeSupported(string aalOType)
		{
			AALWhoUpdater outer = this;

			Dictionary<string, int> adAndAalProps = outer._aalPropertiesProcessor.GetListOfADKeysFromADAndAALMapper();
			string s = aalOType;

			return adAndAalProps.ContainsKey(s.ToLower());
		}
		/// <summary>
		/// Same lookup as Is_aalObjTypeSupported, used at detail level with type:property text.
		/// </summary>
		private bool Is_AdObjTypeSupported(string aalOType)
		{
			AALWhoUpdater outer = this;
			Dictionary<string, int> adAndAalProps = outer._aalPropertiesProcessor.GetListOfADKeysFromADAndAALMapper();
			string s = aalOType;

			return adAndAalProps.ContainsKey(s.ToLower());
		}

		/// <summary>
		/// Parsed form of a mapped AAL prop. With the leading marker, the text from the second
		/// character up to the separator is the lowercased object type and the rest is the property
		/// name. Without the marker the whole text is the property name. A marker with no separator
		/// leaves both empty.
		/// </summary>
		private sealed class ModifiedPropertyRef
		{
			private string _objectType;
			private string _propertyName;

			private ModifiedPropertyRef()
			{
				SetPropertyName(string.Empty);
				SetObjectType(string.Empty);
			}

			internal static ModifiedPropertyRef Parse(string value)
			{
				ModifiedPropertyRef result = new ModifiedPropertyRef();
				if (value.StartsWith(ResourceStrings.GetString(-1403019119)))
				{
					int index = value.IndexOf(ResourceStrings.GetString(-1403019095), StringComparison.Ordinal);
					if (index > -1)
					{
						result.SetObjectType(value.Substring(1, index - 1).ToLower());
						result.SetPropertyName(value.Substring(index + 1));
					}
				}
				else
				{
					result.SetPropertyName(value);
				}
				return result;
			}

			internal string GetObjectType()
			{
				return _objectType;
			}

			private void SetObjectType(string value)
			{
				_objectType = value;
			}

			internal string GetPropertyName()
			{
				return _propertyName;
			}

			private void SetPropertyName(string value)
			{
				_propertyName = value;
			}
		}

		/// <summary>
		/// Old/new value pair; First is the old value and Second the new one in every use here.
		/// </summary>
		private sealed class NamePair
		{
			internal string First = string.Empty;
			internal string Second = string.Empty;

			internal NamePair(string first, string second)
			{
				First = first;
				Second = second;
			}
		}
    }
}
