/*
 * Resolves audit-log cmdlets, parameters, paths and callers against lists read from files located
 * by the executing module, and builds change details for permission cmdlets. The constructor runs
 * InitializeContainers, which fills five containers, and afterwards every lookup only reads them.
 * The converter calls the omit checks to drop events, the name lookups to label objects and
 * properties, GetChangeType to choose the action, and the permission methods for mailbox and
 * recipient permission cmdlets.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.ExchangeServer.AdminAuditLog;
using Ellavan.Auditing.Services.Lists;
using Ellavan.O365.ExchangeAuditDataModel;
using o = Ellavan.O365.ExchangeOnlineResources.Constants;

namespace Ellavan.O365.ExchangeOnline.AALEventProcessing
{
	public class AALEventMapper
	{
		private IOmitContainer _omitCmdletPattern;
		private INameContainer _cmdletNameEventTypes;
		private INameContainer _cmdletParamToPropNames;
		private IOmitContainer _omitPathPattern;
		private IOmitContainer _o365ServiceAccount;

		public AALEventMapper()
		{
			this.InitializeContainers();
		}

		/// <summary>
		/// Each list loads in its own try block, so a missing or unreadable file only logs a
		/// warning and leaves that field as it was while the other lists still load.
		/// </summary>
		public void InitializeContainers()
		{
			try
			{
				var listOmitCmdletNames = OmitContainersLoader.LoadCompositeContainer(ListsUtils.GetFilePathByExecModule(o.OmitCmdletNamesFile));
				var listOmitCmdletParamNames = OmitContainersLoader.LoadCompositeContainer(ListsUtils.GetFilePathByExecModule(o.OmitCmdletParamNamesFile));
				// Cmdlet names and cmdlet/parameter keys share one composite container, so
				// IsOmitCmdlet and IsOmitCmdletParam query the same field.
				_omitCmdletPattern = new CompositeOmitContainer(listOmitCmdletNames, listOmitCmdletParamNames, true);
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(o.LoadingPropertyNamesError + ex.ToString());
			}

			try
			{
				string propNamePath = ListsUtils.GetFilePathByExecModule(o.PropNamesFile);
				// The same file that AALPropertyTypesProvider loads as a composite container is
				// read here as an object container, supplying each cmdlet's action word for
				// GetChangeType.
				_cmdletNameEventTypes = PropNamesContainersLoader.LoadObjectContainer(propNamePath);
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(o.LoadingEventTypesError + ex.ToString());
			}

			try
			{
				string cmdletParamToPropNamesPath = ListsUtils.GetFilePathByExecModule(o.CmdletParamToPropNamesFile);
				_cmdletParamToPropNames = PropNamesContainersLoader.LoadCompositeContainer(cmdletParamToPropNamesPath);
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(o.LoadingDisplayNamesError + ex.ToString());
			}

			try
			{
				string omitPathPath = ListsUtils.GetFilePathByExecModule(o.OmitPathPattern);
				_omitPathPattern = OmitContainersLoader.LoadOmitPathContainer(omitPathPath);
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(o.LoadingPathPatternsError + ex.ToString());
			}

			try
			{
				string o365ServiceAccountsPath = ListsUtils.GetFilePathByExecModule(o.UsersPath);
				this._o365ServiceAccount = OmitContainersLoader.LoadOmitPathContainer(o365ServiceAccountsPath);
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(o.LoadingO365ServiceAccountPatternError + ex.ToString());
			}
		}

		public bool IsOmitCmdlet(string cmdLet)
		{
			return this._omitCmdletPattern.Contains(cmdLet);
		}

		public bool IsOmitCmdletParam(string paramName)
		{
			return this._omitCmdletPattern.Contains(paramName);
		}

		/// <summary>
		///    Maps cmdlet to the object type
		/// </summary>
		public string MapObjectTypeByCmdletWithoutPrefix(string cmdlet)
		{
			// Shares its container with MapPropName, so cmdlet names and cmdlet/parameter keys sit
			// in one list; the converter treats a null result as no mapping.
			return this._cmdletParamToPropNames.ItemName(cmdlet);
		}

		public string MapPropName(string cmdletParamName)
		{
			return this._cmdletParamToPropNames.ItemName(cmdletParamName);
		}

		public bool IsOmitPath(string path)
		{
			return this._omitPathPattern.Contains(path);
		}

		public bool IsOmitUser(string initiator)
		{
			// A caller made only of asterisks is omitted; All is true for an empty string, so an
			// empty caller is omitted too.
			if (initiator.All(e => e.Equals('*')))
				return true;
			return this._o365ServiceAccount.Contains(initiator);
		}

		/// <summary>
		/// The listed action word wins and is compared after lower-casing, so an entry of "Modify"
		/// gives Modified; the cmdlet prefix is read only when the cmdlet has no entry. Unknown
		/// words and unrecognised prefixes both give Removed.
		/// </summary>
		public ActionType GetChangeType(string cmdlet)
		{
			ActionType result = ActionType.Removed;
			var cmdletType = this._cmdletNameEventTypes.ItemName(cmdlet);
			if (null != cmdletType)
			{
				switch (cmdletType.ToLower())
				{
					case "add":
						result = ActionType.Added;
						break;
					case "modify":
						result = ActionType.Modified;
						break;
					case "remove":
						result = ActionType.Removed;
						break;
					default:
						Trace.TraceWarning(o.UnknownActionWarning + cmdletType);
						result = ActionType.Removed;
						break;
				}
				return result;
			}
			//Retreiving action type from the cmdlet name.
			if (cmdlet.StartsWith(o.AddPrefix, StringComparison.OrdinalIgnoreCase))
			{
				result = ActionType.Added;
			}
			else if (cmdlet.StartsWith(o.SetPrefix, StringComparison.OrdinalIgnoreCase))
			{
				result = ActionType.Modified;
			}
			else if (cmdlet.StartsWith(o.RemovePrefix, StringComparison.OrdinalIgnoreCase) || cmdlet.StartsWith(o.DisablePrefix, StringComparison.OrdinalIgnoreCase))
			{
				result = ActionType.Removed;
			}
			else
			{
				result = ActionType.Removed;
			}
			return result;
		}

		/// <summary>
		/// The recipient variant passes the singular permission parameter name to
		/// ProcessPermissionCmdlet, and the mailbox variant passes the plural one.
		/// </summary>
		public ChangeDetail ProcessRecipientPermissionCmdlet(AdminAuditLogEvent ev)
		{
			AdminAuditLogEvent e = ev;
			return ProcessPermissionCmdlet(e, o.AddPermission);
		}

		public ChangeDetail ProcessMailboxPermissionCmdlet(AdminAuditLogEvent ev)
		{
			AdminAuditLogEvent e = ev;
			return ProcessPermissionCmdlet(e, o.AddPermissions);
		}

		/// <summary>
		/// The parameter named cmdParamNamePrefix (any case) gives the identity and the receive-as
		/// parameter (exact case) gives the rights, with the last match winning; with no rights,
		/// the identity alone becomes the value.
		/// </summary>
		private static ChangeDetail GetChangeDetailForReceivePermission(AdminAuditLogEvent e, string cmdParamNamePrefix)
		{
			ChangeDetail changeDetail = new ChangeDetail
			{
				PropertyName = o.PropNameTrustee,
				PropertyNameInternal = o.ReceiveAsPermission
			};

			string identityTo = null;
			string trusteeValue = null;

			foreach (var p in e.CmdletParameters)
			{
				if (p.Name.Equals(cmdParamNamePrefix, StringComparison.OrdinalIgnoreCase))
				{
					identityTo = p.Value;
				}
				else if (p.Name.Equals(o.ReceiveAsPermission))
				{
					trusteeValue = p.Value;
				}
			}

			string currentValue = string.IsNullOrEmpty(trusteeValue) ? identityTo :
				string.Format(o.MailboxAndRightsInside, identityTo, trusteeValue);
			changeDetail.PropertyType = DetailValueType.CollectPropertyValue;
			// Only a case-sensitive add prefix fills CurrentValues; a set cmdlet records the value
			// in PreviousValues.
			bool currentValueAndAdd = e.Cmdlet.StartsWith(o.AddPrefix);
			AddValuesToChangeDetail(changeDetail, currentValue, currentValueAndAdd);
			return changeDetail;
		}

		private static ChangeDetail GetChangeDetailForSendAsPermission()
		{
			return new ChangeDetail
			{
				PropertyName = o.PropNameTrustee,
				PropertyNameInternal = o.SendAsPermission,
				PropertyType = DetailValueType.Unknown
			};
		}

		private static void AddValuesToChangeDetail(ChangeDetail changeDetail, string currentValue, bool currentValueAndAdd)
		{
			// Null or empty values add nothing, so a detail can come back with both value lists
			// empty.
			if (string.IsNullOrEmpty(currentValue))
				return;

			if (currentValueAndAdd)
			{
				changeDetail.CurrentValues.Add(currentValue);
			}
			else
			{
				changeDetail.PreviousValues.Add(currentValue);
			}
		}

		/// <summary>
		/// First throws when no trustee parameter exists, so this relies on ProcessPermissionCmdlet
		/// having found one with Any.
		/// </summary>
		private static ChangeDetail GetChangeDetailForFullAccessPermission(AdminAuditLogEvent e)
		{
			string trusteeValue = default;
			bool currentValueAndAdd = default;
			ChangeDetail changeDetail = new ChangeDetail
			{
				PropertyName = o.PropNameTrustee,
				PropertyNameInternal = o.PropNameTrustee
			};
			// Trustee is the only user for -FullAccess cmdlets
			// - Mail box and rights isn't needed here
			trusteeValue = e.CmdletParameters
				.First(cmdPar => string.Equals(cmdPar.Name, o.PropNameTrustee, StringComparison.OrdinalIgnoreCase))
				.Value;
			changeDetail.PropertyType = DetailValueType.CollectPropertyValue;
			currentValueAndAdd = e.Cmdlet.StartsWith(o.AddPrefix);
			AddValuesToChangeDetail(changeDetail, trusteeValue, currentValueAndAdd);
			return changeDetail;
		}

		/// <summary>
		/// Returns null unless the cmdlet starts with the set or add prefix (case-sensitive), which
		/// lets Convert fall through to per-parameter processing. A trustee parameter wins over a
		/// send-as parameter, and receive-as is the fallback.
		/// </summary>
		private static ChangeDetail ProcessPermissionCmdlet(AdminAuditLogEvent e, string cmdParamNamePrefix)
		{
			ChangeDetail changeDetail = null;

			if (e.Cmdlet.StartsWith(o.SetPrefix) || e.Cmdlet.StartsWith(o.AddPrefix))
			{
				if (e.CmdletParameters.Any(cmdPar => string.Equals(cmdPar.Name, o.PropNameTrustee, StringComparison.OrdinalIgnoreCase)))
				{
					changeDetail = GetChangeDetailForFullAccessPermission(e);
				}
				else if (e.CmdletParameters.Any(cmdPar => string.Equals(cmdPar.Name, o.SendAsPermission, StringComparison.OrdinalIgnoreCase)))
				{
					changeDetail = GetChangeDetailForSendAsPermission();
				}
				else
				{
					changeDetail = GetChangeDetailForReceivePermission(e, cmdParamNamePrefix);
				}
			}

			return changeDetail;
		}
	}
}
