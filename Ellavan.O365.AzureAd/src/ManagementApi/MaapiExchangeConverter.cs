/*
 * Turns a content blob holding a JSON array of audit records into a collection of
 * MaapiExchangeEvent objects. Convert passes the blob to ConvertToEvents, which deserializes it
 * and builds one event per JSON node through ReadEvent. Convert then stamps every event with the
 * content's TimeWritten. ReadEvent walks a node's property keys, matches each one
 * case-insensitively against known names, and copies or parses its value into the matching event
 * field; unmatched keys are ignored. Some fields fall back to defaults on bad values, while
 * CreationTime, Id and UserType throw on malformed input, so the whole conversion fails.
 */
using System;
using System.Diagnostics;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.AzureApi.ManagementApi;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.ManagementApi
{
	using QueryParameterNames = MaapiConversionHelper.QueryParameterNames;

	public class MaapiExchangeConverter : IAuditLogEventConverter<MaapiExchangeEvent>
	{
		/// <summary>
		/// Conversion runs first and stamping second, so an exception during parsing propagates and
		/// no partial collection is returned.
		/// </summary>
		public System.Collections.ObjectModel.Collection<MaapiExchangeEvent> Convert(SubscriptionContent content)
		{
			System.Collections.ObjectModel.Collection<MaapiExchangeEvent> _events = ConvertToEvents(content.Content);
			foreach (MaapiExchangeEvent item in _events)
			{
				// Every event from the same content gets the same TimeWritten, whatever its own
				// CreationTime.
				item.TimeWritten = content.TimeWritten;
			}
			return _events;
		}

		/// <summary>
		/// Events keep the order in which the deserializer yields the nodes; if it yields nothing,
		/// the result is an empty collection.
		/// </summary>
		public static System.Collections.ObjectModel.Collection<MaapiExchangeEvent> ConvertToEvents(string s)
		{
			var jsonElements = JsonDeserializer.Deserialize(s);
			var _events = new System.Collections.ObjectModel.Collection<MaapiExchangeEvent>();
			foreach (var item in jsonElements)
			{
				_events.Add(ReadEvent(item));
			}
			return _events;
		}

		/// <summary>
		/// Starts from a fresh event, so any field whose key is absent keeps its default. Keys are
		/// handled in the dictionary's enumeration order, and only the first matching branch runs
		/// for each key. Scalar fields are overwritten by a later match, and list fields are
		/// appended to.
		/// </summary>
		private static MaapiExchangeEvent ReadEvent(JsonNode e)
		{
			var maapiExcEvent = new MaapiExchangeEvent();
			string key = null;
			foreach (string key2 in e.Properties.Keys)
			{
				key = key2;
				if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.CreationTime))
				{
					// DateTime.Parse throws on a missing or malformed timestamp. A value carrying
					// an offset is converted to local time with Kind Local and is left as is.
					maapiExcEvent.TimeGenerated = DateTime.Parse(e.Properties[key].GetValue());
					// A timestamp with no offset or Z suffix parses as Unspecified. It is
					// relabelled as UTC without shifting its clock value, so 10:00 stays 10:00.
					if (maapiExcEvent.TimeGenerated.Kind == DateTimeKind.Unspecified)
						maapiExcEvent.TimeGenerated =
							DateTime.SpecifyKind(maapiExcEvent.TimeGenerated, DateTimeKind.Utc);
				}
				else if (key.EqualsOrdinalIgnoreCase("Id"))
				{
					// The Guid constructor throws on a malformed or null string, unlike
					// OrganizationId and MailboxGuid, which fall back to Guid.Empty.
					maapiExcEvent.Id = new Guid(e.Properties[key].GetValue());
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.ExternalAccess))
				{
					// If parsing fails, b is false. A warning is traced and ExternalAccess is
					// still assigned false.
					if (!bool.TryParse(e.Properties[key].GetValue(), out bool b))
					{
						Trace.TraceWarning("wrong boolean value {0}", e.Properties[key].GetValue());
					}
					maapiExcEvent.ExternalAccess = b;
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.ObjectId))
				{
					maapiExcEvent.ObjectId = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.Operation))
				{
					maapiExcEvent.Operation = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.OrganizationId))
				{
					// A value that cannot be parsed leaves guid as Guid.Empty.
					Guid.TryParse(e.Properties[key].GetValue(), out Guid guid);
					maapiExcEvent.OrganizationId = guid;
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.OrganizationName))
				{
					maapiExcEvent.OrganizationName = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.OriginatingServer))
				{
					maapiExcEvent.OriginatingServer = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.RecordType))
				{
					// The name is matched case-insensitively. TryParse also accepts numeric
					// strings, so "9999" succeeds even when no member has that value.
					bool b = Enum.TryParse(e.Properties[key].GetValue(), true, out AuditLogRecordType recordType);
					// The IsDefined check resets such undefined numbers, as well as failed parses,
					// to the enum's default.
					maapiExcEvent.RecordType = b && Enum.IsDefined(typeof(AuditLogRecordType), recordType)
						? recordType
						: default(AuditLogRecordType);
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.ResultStatus))
				{
					var resultStatusString = e.Properties[key].GetValue();
					// A "true" or "false" value, in any case, sets ResultStatus. Any other text is
					// kept verbatim in OperationResult, and ResultStatus is left untouched.
					if (bool.TryParse(resultStatusString, out bool resultStatus))
					{
						maapiExcEvent.ResultStatus = resultStatus;
					}
					else
					{
						maapiExcEvent.OperationResult = resultStatusString;
					}
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.UserId))
				{
					maapiExcEvent.UserId = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.UserKey))
				{
					maapiExcEvent.UserKey = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.UserType))
				{
					// This parse is case-sensitive and throws on an unknown name. It accepts
					// numeric strings even when they are undefined.
					maapiExcEvent.UserType = (UserType)Enum.Parse(typeof(UserType), e.Properties[key].GetValue());
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.Workload))
				{
					maapiExcEvent.Workload = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(MaapiConversionHelper.QueryParameterNames.Parameters))
				{
					if (e.Properties.TryGetValue(MaapiConversionHelper.QueryParameterNames.Parameters,
						out JsonVal value))
					{
						// The parsed values are appended to the existing Parameters list rather
						// than replacing it.
						maapiExcEvent.Parameters.AddRange(MaapiConversionHelper.ParseProperties(value.GetValues()));
					}
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.ClientIpAddress))
				{
					maapiExcEvent.ClientIpAddress = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.ClientInfoString))
				{
					maapiExcEvent.ClientInfoString = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.ClientMachineName))
				{
					maapiExcEvent.ClientMachineName = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.ClientProcessName))
				{
					maapiExcEvent.ClientProcessName = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.ClientVersion))
				{
					maapiExcEvent.ClientVersion = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.CrossMailboxOperation))
				{
					// An unparseable value yields false.
					bool.TryParse(e.Properties[key].GetValue(), out bool result);
					maapiExcEvent.CrossMailboxOperation = result;
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.LogonType))
				{
					maapiExcEvent.LogonType = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.LogonUserDisplayName))
				{
					maapiExcEvent.LogonUserDisplayName = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.LogonUserSid))
				{
					maapiExcEvent.LogonUserSid = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.MailboxGuid))
				{
					Guid.TryParse(e.Properties[key].GetValue(), out Guid mailboxGuid);
					// Only Id is set on the existing Mailbox object; a value that cannot be parsed
					// stores Guid.Empty.
					maapiExcEvent.Mailbox.Id = mailboxGuid;
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.MailboxOwnerSid))
				{
					maapiExcEvent.Mailbox.OwnerSid = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.MailboxOwnerUpn))
				{
					maapiExcEvent.Mailbox.OwnerUpn = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.SendAsUserMailboxGuid))
				{
					maapiExcEvent.SendAsUserMailboxGuid = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.SendAsUserSmtp))
				{
					maapiExcEvent.SendAsUserSmtp = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.SendOnBehalfOfUserMailboxGuid))
				{
					maapiExcEvent.SendOnBehalfOfUserMailboxGuid = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.SendOnBehalfOfUserSmtp))
				{
					maapiExcEvent.SendOnBehalfOfUserSmtp = e.Properties[key].GetValue();
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.Folder))
				{
					if (!e.Properties.TryGetValue(QueryParameterNames.Folder, out JsonVal val))
					{
						// A failed lookup skips to the next key and leaves Folder unchanged.
						continue;
					}
					var folder = MaapiConversionHelper.ParseFolder(val.GetNodeValue());
					// Id and Path are copied into the event's existing Folder object rather than
					// replacing it.
					maapiExcEvent.Folder.Id = folder.Id;
					maapiExcEvent.Folder.Path = folder.Path;
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.AffectedItems))
				{
					if (e.Properties.TryGetValue(QueryParameterNames.AffectedItems, out JsonVal val))
					{
						foreach (var item in val.GetValues())
						{
							// Each array element becomes one AffectedItems entry, appended in
							// array order.
							maapiExcEvent.AffectedItems.Add(MaapiConversionHelper.ParseDetails(item.GetNodeValue()));
						}
					}
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.Folders))
				{
					if (e.Properties.TryGetValue(QueryParameterNames.Folders, out JsonVal val))
					{
						foreach (var item in val.GetValues())
						{
							// Each array element is parsed as a folder and appended to Folders.
							maapiExcEvent.Folders.Add(MaapiConversionHelper.ParseFolder(item.GetNodeValue()));
						}
					}
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.DestFolder))
				{
					if (e.Properties.TryGetValue(QueryParameterNames.DestFolder, out JsonVal val))
					{
						var folder = MaapiConversionHelper.ParseFolder(val.GetNodeValue());
						// As with Folder, only Id and Path are copied into the existing
						// DestFolder.
						maapiExcEvent.DestFolder.Id = folder.Id;
						maapiExcEvent.DestFolder.Path = folder.Path;
					}
				}
				else if (key.EqualsOrdinalIgnoreCase(QueryParameterNames.Item))
				{
					if (e.Properties.TryGetValue(QueryParameterNames.Item, out JsonVal val))
					{
						// The variable named folder holds the parsed item details. Only the fields
						// assigned below are copied into the existing Item and its ParentFolder.
						var folder = MaapiConversionHelper.ParseDetails(val.GetNodeValue());
						maapiExcEvent.Item.Id = folder.Id;
						maapiExcEvent.Item.ParentFolder.Id = folder.ParentFolder.Id;
						maapiExcEvent.Item.ParentFolder.Path = folder.ParentFolder.Path;
						maapiExcEvent.Item.Subject = folder.Subject;
						maapiExcEvent.Item.IsRecord = folder.IsRecord;
						maapiExcEvent.Item.InternetMessageId = folder.InternetMessageId;
					}
				}
			}

			// An event is returned even if no key matched, in which case every field keeps its
			// default.
			return maapiExcEvent;
		}
	}
}
