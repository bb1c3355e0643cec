/*
 * Turns one admin audit log event into a Change, or into null when the event is dropped. Convert
 * filters by cmdlet, caller and tenant-relative object path through AALEventMapper, then fills in
 * the action, object type, initiator, server and time. Mailbox and recipient permission cmdlets
 * get one permission detail from the mapper. Other events get a detail for each kept parameter,
 * typed by AALPropertyTypesProvider. A removal that ends with no detail is dropped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Ellavan.ADA.ExchangeServer.AdminAuditLog;
using Ellavan.O365.CloudServices.TenantMetadata;
using Ellavan.O365.ExchangeAuditDataModel;
using o = Ellavan.O365.ExchangeOnlineResources.Constants;

namespace Ellavan.O365.ExchangeOnline.AALEventProcessing
{
	internal class AalEventToChangeConveter
	{
		/// <summary>
		/// Separators stripped from the front of a path once the tenant OU is cut away.
		/// </summary>
		private static char[] trimSynbols = {'/', '\\'};
		private readonly AALEventMapper _eventMapper;
		private readonly AALPropertyTypesProvider _propertyTypesProvider;
		private readonly TenantMetadataContainer _tenantMetadata;

		public AalEventToChangeConveter(TenantMetadataContainer container)
		{
			_tenantMetadata = container;
			_eventMapper = new AALEventMapper();
			_propertyTypesProvider = new AALPropertyTypesProvider();
		}

		/// <summary>
		/// Convert method
		/// </summary>
		public Change Convert(AdminAuditLogEvent e)
		{
			// Omit unnecessary events
			if (_eventMapper.IsOmitCmdlet(e.Cmdlet)) return null;
			if (_eventMapper.IsOmitUser(e.Caller)) return null;

			Change result;

			// Getting the object path. 
			var objPath = GetObjectPath(e);
			// The OU is cut before the omit-path check, so path patterns match tenant-relative
			// paths.
			objPath = TrimTenantOU(objPath, _tenantMetadata.OrganizationalUnit);

			// if object path is filtered, this is unnecessary event or unknown type
			if (_eventMapper.IsOmitPath(objPath))
				return null;

			// Getting the object type. The base prefix is "Add-", "New-" and so on
			string objType = MapObjectType(e);

			// DuplicateId is a new Guid on every call, so converting one event twice yields two
			// ids.
			result = new Change
			{
				Action = this._eventMapper.GetChangeType(e.Cmdlet),
				DuplicateId = Guid.NewGuid(),
				Name = e.ObjectModified,
				ObjectPath = objPath,
				ObjectType = objType
			};

			result.Subject.Initiator = e.Caller;
			result.Subject.OriginatingServer = GetOriginatingServer(e.OriginatingServer);
			result.Subject.ModificationTime = e.RunDate;

			if (e.CmdletNameWithoutPrefix.Equals(o.AddMailboxPermission, StringComparison.OrdinalIgnoreCase)
				|| e.CmdletNameWithoutPrefix.Equals(o.AddMailboxFolderPermission,
					StringComparison.OrdinalIgnoreCase))
			{
				// A null detail means the cmdlet lacks the set or add prefix, and the event then
				// goes on to the parameter loop.
				var changeDetail = this._eventMapper.ProcessMailboxPermissionCmdlet(e);
				if (null != changeDetail)
				{
					result.ChangeDetails.Add(changeDetail);
					return result;
				}
			}

			if (e.CmdletNameWithoutPrefix.Equals(o.AddRecipientPermission, StringComparison.OrdinalIgnoreCase))
			{
				var changeDetail = this._eventMapper.ProcessRecipientPermissionCmdlet(e);
				if (null != changeDetail)
				{
					result.ChangeDetails.Add(changeDetail);
					return result;
				}
			}

			var addedDetail = false;
			foreach (var p in e.CmdletParameters)
			{
				// The key, e.g. "X/Y" for cmdlet X and parameter Y, drives the omit list, the name
				// map and the property-type map.
				var cmdParamName = e.Cmdlet + "/" + p.Name;

				if (this._eventMapper.IsOmitCmdletParam(cmdParamName))
					continue;

				var propName = this._eventMapper.MapPropName(cmdParamName) ?? 
				               GetDisplayName(p.Name, false);

				var detail = new ChangeDetail
				{
					PropertyName = propName,
					PropertyNameInternal = p.Name					
				};

				detail.PropertyType = this._propertyTypesProvider.MapPropertyType(cmdParamName);

				// For added or modified objects, an empty value is skipped unless the type is
				// Unknown; removals keep every parameter that is not omitted.
				if ((result.Action == ActionType.Added || result.Action == ActionType.Modified) &&
				    !(!string.IsNullOrEmpty(p.Value) || detail.PropertyType == DetailValueType.Unknown))
					continue;

				ProcessDetailValues(e.Cmdlet, p, detail);

				result.ChangeDetails.Add(detail);
				addedDetail = true;
			}

			//SHP-4489 Calendar permissions for a user.
			if (!addedDetail && result.Action == ActionType.Removed)
			{
				// A removal with no detail can still be kept through a cmdlet/EmptyPropName entry
				// in the name map, which gives one value-less detail.
				var deletedProperty = e.Cmdlet + "/" + o.EmptyPropName;
				var displayName = this._eventMapper.MapPropName(deletedProperty);
				if (!string.IsNullOrEmpty(displayName))
				{
					var changeDetail = new ChangeDetail
					{
						PropertyName = displayName,
						PropertyNameInternal = displayName.Replace(o.sharedParam, string.Empty), // Added only for prop value is filled.
						PropertyType = DetailValueType.Unknown
					};
					result.ChangeDetails.Add(changeDetail);
				}

			}

			// Added and modified changes are returned even without details; only removals need
			// one.
			if ((result.Action == ActionType.Removed) && (result.ChangeDetails.Count == 0))
																			return null;
			return result;
		}

		/// <summary>
		/// Cuts from the first '(' and trims trailing spaces, e.g. "EX1 (a)" has '(' at 4, giving
		/// "EX1"; a '(' at index 0, or none at all, leaves the string unchanged.
		/// </summary>
		private string GetOriginatingServer(string originatingServer)
		{
			int firstBracketPosition = originatingServer.IndexOf('(');
			return firstBracketPosition > 0
				? originatingServer.Substring(0, firstBracketPosition).TrimEnd()
				: originatingServer;
		}

		private string MapObjectType(AdminAuditLogEvent e)
		{
			string cmdlet = e.CmdletNameWithoutPrefix;
			string type = this._eventMapper.MapObjectTypeByCmdletWithoutPrefix(cmdlet);
			if (type == null)
			{
				type = GetDisplayName(cmdlet, false);
			}
			return type;
		}

		/// <summary>
		/// Falls back to the first Identity parameter (any case) when ObjectModified is null or
		/// empty, and then to an empty string.
		/// </summary>
		public string GetObjectPath(AdminAuditLogEvent e)
		{
			if (!string.IsNullOrEmpty(e.ObjectModified))
			{
				return e.ObjectModified;
			}

			foreach (var p in e.CmdletParameters)
			{
				if (!p.Name.Equals(o.IdentityParName, StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}

				return p.Value;
			}
			return string.Empty;
		}

		/// <summary>
		/// Collected-value parameters of set cmdlets go to PreviousValues; every other case goes to
		/// CurrentValues.
		/// </summary>
		public void ProcessDetailValues(string cmdlet, CmdletParameter cmdlParam, ChangeDetail detail)
		{
			if (detail.PropertyType == DetailValueType.CollectPropertyValue
			    && cmdlet.StartsWith(o.SetPrefix, StringComparison.OrdinalIgnoreCase))
			{
				detail.PreviousValues.Add(cmdlParam.Value);
			}
			else
			{
				detail.CurrentValues.Add(cmdlParam.Value);
			}
		}

		private static string TrimTenantOU(AdminAuditLogEvent e, TenantMetadataContainer container)
		{
			var path = TrimTenantOU(e.ObjectModified, container.OrganizationalUnit);
			return path;
		}

		/// <summary>
		///    Trims the tenant OU from the beginning of ou name
		/// </summary>
		private static string TrimTenantOU(string path, string tenantOU)
		{
			// An exact, case-sensitive match is kept whole; otherwise the OU is found
			// case-insensitively anywhere in the path and all text through its end is removed,
			// e.g. "Org1/Users/X" with OU "org1" gives "Users/X". A path without the OU comes back
			// unchanged.
			string result = path;
			if (string.Equals(path, tenantOU))
			{
				result = path;
			}
			else
			{
				int trimIndex = path.IndexOf(tenantOU, StringComparison.OrdinalIgnoreCase);
				if (trimIndex < 0)
				{
					return result;
				}
				result = path.Remove(0, trimIndex + tenantOU.Length).TrimStart(trimSynbols);
			}
			return result;
		}

		/// <summary>
		///    Revert property type Name -> Display Name
		/// </summary>
		private static string GetDisplayName(string name, bool tryAutoConvert)
		{
			// Joins the matches of CapitalChars, adding sharedParam after each match longer than
			// one character; both callers pass tryAutoConvert as false. The result is used only
			// if, ignoring case, sharedParam and MailFolderReplace, it equals the input;
			// otherwise, or on any exception, the input is returned.
			try
			{
				string displayName = string.Empty;
				foreach (Match match in Regex.Matches(name, o.CapitalChars))
				{
					if (match.Value.Length > 1)
					{
						displayName = displayName + match.Value + o.sharedParam;
					}
					else
					{
						displayName += match.Value;
					}
				}
				displayName = displayName.Trim();
				if (tryAutoConvert)
				{
					string[] nameArray = displayName.Split(new[] {' '});
					for (var i = 1; i < nameArray.Length; i++)
					{
						var word = nameArray[i];
						if (word.Length <= 1 || word.Substring(1) != word.Substring(1).ToLower())
						{
							continue;
						}
						nameArray[i] = word[0].ToString().ToLower() + word.Substring(1);
					}
					displayName = string.Join(o.sharedParam, nameArray);
				}
				// Cannot construct correct name, return original
				if (displayName.ToLower().Replace(o.sharedParam, string.Empty).Replace(o.MailFolderReplace, string.Empty) != name.ToLower().Replace(o.sharedParam, string.Empty)
					                                                        .Replace(o.MailFolderReplace, string.Empty))
				{
					displayName = name;
				}
				return displayName;
			}
			catch (Exception ex)
			{
				Trace.TraceError("Failed to build the display name for " + name + Environment.NewLine + ex.ToString());
				return name;
			}
		}
	}
}
