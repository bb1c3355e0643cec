/*
 * Matches AALResult events to AD change records by object path, and fills in who made each change
 * where AALWhoUpdaterServices reports a bad who. LoadIgnoreLists must run before IsIgnored or
 * IsIgnoredFor, which read the dictionaries it creates. ApplyEventsToChanges handles rename
 * changes by comparing event time with subject times. ApplyPropertyUpdates handles property,
 * member and whole-object updates. Each event that leads to an update is passed to the shared
 * AALWhoUpdater through AddUnmatched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.AAL;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.ADA.Common.EllavanLists;

internal sealed class ShareChangeProcessor
{
	public ShareChangeProcessor(AALWhoUpdater whoUpdater)
	{
		this.whoUpdater = whoUpdater;
		this.cmdletProcessorFactory = new ADCmdletProcessorFactory();
		// The offset is read from settings once here, so later changes to the settings are not
		// seen by this instance.
		this.eventOffset = TimeSpan.FromMilliseconds(Singleton<AdminAuditLogSettingsManager>.Instance.GetOrLoadSettings().EventOffsetMilliseconds);
	}

	public bool IsIgnored(string objectName)
	{
		return this.IsIgnoredFor(objectName, string.Empty);
	}

	public bool HasUnellipsedProperty(AALResult._Event auditEvent)
	{
		if (auditEvent.Cmdlet.EqualsCaseInsensitive(ResourceStrings.GetString(-1403015972)))
		{
			// Only one named property of one cmdlet is examined. The result is true when that
			// property exists and its EllipsisApplied flag is false, and false for any other
			// cmdlet or when the property is missing.
			AALResult._Event._ModifiedProperties._Property property = auditEvent.ModifiedProperties.Properties.FirstOrDefault((candidate) => candidate.Name.EqualsCaseInsensitive(ResourceStrings.GetString(-1403015990)));
			if (property != null)
			{
				return !property.EllipsisApplied;
			}
		}
		return false;
	}

	public bool IsIgnoredFor(string objectName, string propertyName)
	{
		// Both names are lowercased before lookup. The first key pairs object and property, while
		// the second joins a fixed prefix with the property alone, so one entry of that form
		// covers the property on every object.
		return this.ignoredObjectProperties.ContainsKey(objectName.ToLower() + ResourceStrings.GetString(-1403015943) + propertyName.ToLower()) || this.ignoredObjectProperties.ContainsKey(ResourceStrings.GetString(-1403015951) + propertyName.ToLower());
	}

	public void LoadIgnoreLists()
	{
		try
		{
			// The dictionaries are replaced rather than merged, so calling this again reloads from
			// scratch.
			this.ignoredObjectProperties = new Dictionary<string, string>();
			this.ignoredNames = new Dictionary<string, string>();
			string filePath = Ellavan.ADA.Common.PropertyNamesProcessor.GetFilePathByExecModule(ResourceStrings.GetString(-1403016058), null);
			Dictionary<string, string> data = new TxtFileReader(filePath).GetData(false);
			if (data.ContainsKey(ResourceStrings.GetString(-1403016020)))
			{
				foreach (string entry in data[ResourceStrings.GetString(-1403016020)].Split(new char[]
				{
					','
				}))
				{
					// Entries are lowercased and trimmed to match the keys IsIgnoredFor builds. A
					// repeated entry makes Dictionary.Add throw, which the empty catch absorbs,
					// ending loading at that point.
					this.ignoredObjectProperties.Add(entry.ToLower().Trim(), string.Empty);
				}
			}
			if (data.ContainsKey(ResourceStrings.GetString(-1403016003)))
			{
				foreach (string entry in data[ResourceStrings.GetString(-1403016003)].Split(new char[]
				{
					','
				}))
				{
					this.ignoredNames.Add(entry.ToLower().Trim(), string.Empty);
				}
			}
		}
		catch (Exception)
		{
		}
	}

	public bool IsEventDriven(ADChangeElem change)
	{
		string objectType = change.strObjectType.ToLower();
		// Adds and modifications of three object types count as event driven whatever their
		// details; other changes count only when at least one detail came from an event.
		if (change.ctChangeType == ChangeType.Add || change.ctChangeType == ChangeType.Modify)
		{
			if (objectType == ResourceStrings.GetString(-1403016113) || objectType == ResourceStrings.GetString(-1403016126) || objectType == ResourceStrings.GetString(-1403016106))
			{
				return true;
			}
		}
		foreach (ADChangeDetails details in change.arrDetails)
		{
			if (details.bFromEvent)
			{
				return true;
			}
		}
		return false;
	}

	private List<ADChangeElem> FindMatchingChanges(AALResult._Event auditEvent, IList<ADChangeElem> changes)
	{
		List<ADChangeElem> list = new List<ADChangeElem>();
		string objectPath;
		// Canonical object names are first converted to the AD path form; otherwise the
		// modified-object text is used directly. The comparison ignores case and can return
		// several changes for one path.
		if (auditEvent.FormatMO(true) != FormatModifiedObject.Canonical)
		{
			objectPath = auditEvent.ObjectModified;
		}
		else
		{
			objectPath = auditEvent.ConvertAALObjectNameToADCRPath();
		}
		objectPath = objectPath.ToLower();
		foreach (ADChangeElem change in changes)
		{
			if (objectPath == change.strObjectPath.ToLower())
			{
				list.Add(change);
			}
		}
		return list;
	}

	public void ApplyEventsToChanges(IList<ADChangeElem> changes, IList<AALResult._Event> auditEvents)
	{
		foreach (AALResult._Event auditEvent in auditEvents)
		{
			Trace.TraceInformation(ResourceStrings.GetString(-1403016094), new object[]
			{
				auditEvent.ObjectModified
			});
			List<ADChangeElem> list = this.FindMatchingChanges(auditEvent, changes);
			Trace.TraceInformation(ResourceStrings.GetString(-1403016183), new object[]
			{
				list.Count
			});
			foreach (ADChangeElem change in list)
			{
				// Only changes that still contain a bad who are revisited; a failure on one change
				// is logged and the loop goes on with the next.
				if (AALWhoUpdaterServices.ADElemContainsBadWho(change))
				{
					try
					{
						this.UpdateRenamedObject(change, auditEvent);
					}
					catch (Exception ex)
					{
						Trace.TraceWarning(ResourceStrings.GetString(-1403016157), new object[]
						{
							change.strObjectPath,
							auditEvent.ObjectModified,
							ex
						});
					}
				}
			}
		}
	}

	private void UpdateRenamedObject(ADChangeElem change, AALResult._Event auditEvent)
	{
		// Only rename changes of one object type are handled, and within them only details with
		// one particular full property name.
		if (change.ctChangeType == ChangeType.Rename && change.strObjectType.EqualsCaseInsensitive(ResourceStrings.GetString(-1403016126)))
		{
			Trace.TraceInformation(ResourceStrings.GetString(-1403015699), new object[]
			{
				change.strObjectPath
			});
			bool updated = false;
			foreach (ADChangeDetails details in change.arrDetails)
			{
				if (!details.strPropName_Full.EqualsCaseInsensitive(ResourceStrings.GetString(-1403015683)))
				{
					continue;
				}
				if (AALWhoUpdaterServices.ADDetailContainsBadWho(details))
				{
					if (details.Subjects.Any<Subject>())
					{
						// The window spans the modification times of computer-account subjects,
						// widened by the offset on both sides. With subjects at 10:00:00 and
						// 10:00:05 and an offset of 2000 ms, the event must run between 09:59:58
						// and 10:00:07. If no subject is a computer account, the start falls after
						// the end and no event matches.
						DateTime earliest = DateTime.MaxValue;
						DateTime latest = DateTime.MinValue;
						foreach (Subject subject in details.Subjects)
						{
							if (subject.IsComputerAccount())
							{
								if (earliest > subject.ModificationTime)
								{
									earliest = subject.ModificationTime;
								}
								if (latest < subject.ModificationTime)
								{
									latest = subject.ModificationTime;
								}
							}
						}
						DateTime rangeStart = earliest.Subtract(this.eventOffset);
						DateTime rangeEnd = latest.Add(this.eventOffset);
						Trace.TraceInformation(ResourceStrings.GetString(-1403015794), new object[]
						{
							rangeStart,
							rangeEnd
						});
						try
						{
							if (auditEvent.RunDate >= rangeStart && auditEvent.RunDate <= rangeEnd)
							{
								Trace.TraceInformation(ResourceStrings.GetString(-1403015783), new object[]
								{
									auditEvent.RunDate
								});
								updated = true;
								AALWhoUpdaterServices.UpdateWhoADDetail(details, auditEvent);
								this.whoUpdater.AddUnmatched(auditEvent);
							}
						}
						catch (Exception ex)
						{
							Trace.TraceWarning(ResourceStrings.GetString(-1403015869), new object[]
							{
								auditEvent.RunDateUTC,
								ex
							});
						}
					}
					else
					{
						// A detail with no subjects takes the event's who without any time check.
						updated = true;
						AALWhoUpdaterServices.UpdateWhoADDetail(details, auditEvent);
						this.whoUpdater.AddUnmatched(auditEvent);
					}
				}
			}
			if (updated)
			{
				// The element's own who is rebuilt from its details only when at least one detail
				// changed.
				AALWhoUpdaterServices.UpdateWhoADElemByDetails(change);
			}
		}
	}

	public void ApplyPropertyUpdates(Dictionary<AALResult._Event, List<string>> eventProperties, List<ADChangeElem> changes)
	{
		foreach (AALResult._Event auditEvent in eventProperties.Keys)
		{
			List<ADChangeElem> list = this.FindMatchingChanges(auditEvent, changes);
			using (List<string>.Enumerator enumerator = eventProperties[auditEvent].GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string propertyName = enumerator.Current;
					string oldValue = string.Empty;
					string newValue = string.Empty;
					if (propertyName.Length <= 0)
					{
						// An empty property name means the event updates the whole object rather
						// than a single property.
						this.UpdateObjectChanges(auditEvent, changes);
					}
					else
					{
						if (propertyName.ToLower() == ResourceStrings.GetString(-1403015816))
						{
							// The member path searches all changes known to the who updater; when
							// it reports no update, the event is not added as unmatched.
							if (!AALMemberUpdater.UpdateMembers(auditEvent, changes, this.whoUpdater.GetAllADChanges()))
							{
								continue;
							}
							this.whoUpdater.AddUnmatched(auditEvent);
						}
						else
						{
							AALEventAnalyzer.FindAALPropertyValues(auditEvent, propertyName, ref oldValue, ref newValue);
							bool updated = false;
							foreach (ADChangeElem change in list)
							{
								foreach (ADChangeDetails details in change.arrDetails)
								{
									if (details.strPropName_Full.EqualsCaseInsensitive(propertyName))
									{
										// A detail matches when both its old and new values equal
										// the event's, for example old a and new b on both sides;
										// for the one special property name, the values are not
										// compared.
										if ((oldValue == details.strOldVal && newValue == details.strNewVal) || propertyName.EqualsCaseInsensitive(ResourceStrings.GetString(-1403015926)))
										{
											AALWhoUpdaterServices.UpdateWhoADDetail(details, auditEvent);
											updated = true;
										}
									}
								}
								if (updated)
								{
									change.bIsReferencedToAAL = true;
									AALWhoUpdaterServices.UpdateWhoADElemByDetails(change);
								}
							}
							if (updated)
							{
								this.whoUpdater.AddUnmatched(auditEvent);
							}
						}
					}
				}
			}
		}
	}

	private void UpdateObjectChanges(AALResult._Event auditEvent, List<ADChangeElem> changes)
	{
		// Creation is decided by the lowercased cmdlet name prefix: creation events match only Add
		// changes, and all other events match only Modify changes.
		bool isCreation = auditEvent.Cmdlet.ToLower().StartsWith(ResourceStrings.GetString(-1403015917));
		List<ADChangeElem> list = this.FindMatchingChanges(auditEvent, changes);
		bool updated = false;
		using (List<ADChangeElem>.Enumerator enumerator = list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ADChangeElem change = enumerator.Current;
				if (isCreation && change.ctChangeType != ChangeType.Add)
				{
					continue;
				}
				if (!isCreation && change.ctChangeType != ChangeType.Modify)
				{
					continue;
				}
				if (AALWhoUpdaterServices.ADElemContainsBadWho(change))
				{
					AALWhoUpdaterServices.UpdateWhoADElemAndDetails(change, auditEvent);
					updated = true;
					// Only the first matching change with a bad who is updated for each event.
					break;
				}
			}
		}
		if (updated)
		{
			this.whoUpdater.AddUnmatched(auditEvent);
		}
	}

	private Dictionary<string, string> ignoredNames;

	private Dictionary<string, string> ignoredObjectProperties;

	private AALWhoUpdater whoUpdater;

	private ADCmdletProcessorFactory cmdletProcessorFactory;

	private TimeSpan eventOffset;
}
