/*
 * Checks and adjusts domain controller policy templates so that success events are audited for
 * directory service access and account management, and so that a given user holds the right to
 * manage the auditing and security log. CheckAuditPolicySettings reads each template through
 * PolicyDCTemplateFile and produces an AuditPolicyResult holding current and proposed values.
 * AutoSetAuditPolicySettings takes such a result and rewrites the same template in memory. Only
 * after all three settings are handled does it write the file once. Both phases depend on the
 * result's PolicyDataFile reference, so the check must run before the adjustment.
 */
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.ADA.Common.ActiveDirectoryServices;
using Ellavan.Common.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Ellavan.ADA.Common.Audit
{
	public class AuditPolicyTuner
	{
		/// <summary>
		/// Runs the three checks in order on one template. An exception in a later check leaves the
		/// fields set by earlier checks in place and marks the result with FlagException.
		/// </summary>
		public AuditPolicyResult CheckAuditPolicySettings(string domainDN, PolicyDCTemplateFile policyFile, string userName)
		{
			AuditPolicyResult result = new AuditPolicyResult();
			result.DomainController = policyFile.DC_Name;
			result.PolicyDataFile = policyFile;
			result.FindDCPolicyTemplate = true;
			result.PathToPolicyTemplate = result.PolicyDataFile.DC_Path_To_File;
			// A template that was read but is not Unicode is returned with only the header fields
			// set, no checks run and no error flag.
			if (result.PolicyDataFile.Read_Success)
			{
				if (result.PolicyDataFile.Is_Unicode)
				{
					try
					{
						CheckDirectoryServiceAccess(result);
						CheckAccountManagement(result);
						CheckManageAuditingAndSecurityLog(result, domainDN, userName);

					}
					catch (System.Runtime.InteropServices.COMException e)
					{
						Trace.TraceError("Exception: " + e.Message);
						Trace.TraceError("StackTrace: " + e.StackTrace);

						string message = e.Message;

						// Appends a readable text for the COM HRESULT when one is found; any
						// failure of that lookup is ignored so that the original message is still
						// reported.
						try
						{
							HResultConvertToMessage message_Former = new HResultConvertToMessage();
							String message1 = message_Former.GetMessage(e.ErrorCode);    // Convert to message
							if (!String.IsNullOrEmpty(message1))
							{
								message = e.Message + "   Message: " + message1;
							}
						}
						catch { }

						result.Error = System.String.Format(ADCR_AuditResourcesUI.AuditPolicyDetectingError, message);
						result.FlagException = true;
					}
					catch (System.Exception e)
					{
						Trace.TraceError("Exception: " + e.Message);
						Trace.TraceError("StackTrace: " + e.StackTrace);
						Trace.TraceError(e.GetType().ToString());

						result.Error = System.String.Format(ADCR_AuditResourcesUI.AuditPolicyDetectingError, e.Message);
						result.FlagException = true;
					}
				}
			}
			else
			{
				// A read failure copies the file's own error text rather than formatting a
				// resource message.
				result.Error = result.PolicyDataFile.Error;
				result.FlagException = true;
			}
			return result;
		}
		/// <summary>
		/// Clears the caller's list first, then adds one result per template in enumeration order.
		/// An empty sequence therefore leaves the list empty.
		/// </summary>
		public void CheckAuditPolicySettings(string domainDN, IEnumerable<PolicyDCTemplateFile> defaultDomainControllersPolicyFiles, string userName, List<AuditPolicyResult> lstAPR)
		{
			lstAPR.Clear();
			foreach (PolicyDCTemplateFile policyFile in defaultDomainControllersPolicyFiles)
			{
				AuditPolicyResult result = CheckAuditPolicySettings(domainDN, policyFile, userName);
				if (!string.IsNullOrEmpty(userName))
				{
					result.AccountName = userName;
				}
				lstAPR.Add(result);
			}
		}
		void CheckDirectoryServiceAccess(AuditPolicyResult result)
		{
			string value = string.Empty;
			bool policyFlag = false;
			// Reads the directory service access audit value from the registry-values section; an
			// absent entry comes back as an empty string.
			string _value = result.PolicyDataFile.GetValue(MsaudpolApplier.SectionRegistryValuesSign, MsaudpolApplier.AuditPolicyChangeAuditDsAccessPath, string.Empty);
			CheckAuditPolicy(_value, ref policyFlag, ref value);
			result.AuditDirectoryServiceAccess = policyFlag;
			result.AuditDirectoryServiceAccessValue = value;
			if (string.IsNullOrEmpty(_value))
			{
				result.AuditDirectoryServiceAccessNewValue = ADCR_AuditResourcesUI.PolicySuccess;
				return;
			}
			// The proposed value mirrors what AutoSetAuditPolicySettings would write. 'No
			// auditing' becomes success, and failure-only becomes success and failure, so that
			// failure auditing is kept.
			if (_value == DomainControllerPolicyXmlFile.DenyAll)
			{
				result.AuditDirectoryServiceAccessNewValue = ADCR_AuditResourcesUI.PolicySuccess;
			}
			if ((_value == DomainControllerPolicyXmlFile.AllowSuccess) && (!result.AuditDirectoryServiceAccess))
			{
				result.AuditDirectoryServiceAccessNewValue = ADCR_AuditResourcesUI.PolicySuccess;
			}
			if ((_value == DomainControllerPolicyXmlFile.AllowSucessFailure) && (!result.AuditDirectoryServiceAccess))
			{
				result.AuditDirectoryServiceAccessNewValue = ADCR_AuditResourcesUI.PolicySuccessFailure;
			}
			if (_value == DomainControllerPolicyXmlFile.AllowFailure)
			{
				result.AuditDirectoryServiceAccessNewValue = ADCR_AuditResourcesUI.PolicySuccessFailure;
			}
		}
		/// <summary>
		/// Same mapping as CheckDirectoryServiceAccess, applied to the account management audit
		/// value.
		/// </summary>
		void CheckAccountManagement(AuditPolicyResult result)
		{

			string value = string.Empty;
			bool policyFlag = false;
			string _value = result.PolicyDataFile.GetValue(MsaudpolApplier.SectionRegistryValuesSign, MsaudpolApplier.AuditPolicyChangeAuditManageAccountsPath, string.Empty);
			CheckAuditPolicy(_value, ref policyFlag, ref value);
			result.AuditAccountManagement = policyFlag;
			result.AuditAccountManagementValue = value;

			if (string.IsNullOrEmpty(_value))
			{
				result.AuditAccountManagementNewValue = ADCR_AuditResourcesUI.PolicySuccess;
				return;
			}
			if (_value == DomainControllerPolicyXmlFile.DenyAll)
			{
				result.AuditAccountManagementNewValue = ADCR_AuditResourcesUI.PolicySuccess;
			}
			if ((_value == DomainControllerPolicyXmlFile.AllowSuccess) && (!result.AuditAccountManagement))
			{
				result.AuditAccountManagementNewValue = ADCR_AuditResourcesUI.PolicySuccess;
			}
			if ((_value == DomainControllerPolicyXmlFile.AllowSucessFailure) && (!result.AuditAccountManagement))
			{
				result.AuditAccountManagementNewValue = ADCR_AuditResourcesUI.PolicySuccessFailure;
			}
			if (_value == DomainControllerPolicyXmlFile.AllowFailure)
			{
				result.AuditAccountManagementNewValue = ADCR_AuditResourcesUI.PolicySuccessFailure;
			}
		}
		/// <summary>
		/// Decides whether userName holds the right to manage the auditing and security log. It
		/// tries, in turn, a literal name match, a match on the user's own SID, and a match on any
		/// of the user's group SIDs.
		/// </summary>
		void CheckManageAuditingAndSecurityLog(AuditPolicyResult result, string domainDN, string userName)
		{
			bool exists;
			#region Parsing
			string data = result.PolicyDataFile.GetValue(MsaudpolApplier.UserRightsSign, MsaudpolApplier.ManageAuditingAndSecurityLogPath, string.Empty);
			if (string.IsNullOrEmpty(data))
			{
				result.ManageAuditingAndSecurityLog = false;
				result.ManageAuditingAndSecurityLogValue = ADCR_AuditResourcesUI.PolicyNotDefined;
				return;
			}
			// Entries are compared as whole tokens; an empty token, such as one left by a trailing
			// comma, is dropped.
			var data_hash = new List<string>(data.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
			exists = data_hash.Contains(userName);
			#endregion
			#region Searching the user
			if (!exists)
			{
				try
				{
					// The NTAccount constructor throws on a null or empty name; the outer catch
					// traces that, and exists stays false.
					NTAccount user_ntAccount = new NTAccount(userName);
					try
					{
						// A name that cannot be mapped to a SID skips only this step; the group
						// lookup below still runs.
						IdentityReference user_SID = user_ntAccount.Translate(typeof(SecurityIdentifier));
						if (user_SID != null && !String.IsNullOrEmpty(user_SID.Value))
						{
							exists = data_hash.Contains(MsaudpolApplier.SID + user_SID.Value);
						}
					}
					catch (IdentityNotMappedException) { }
					if (!exists)
					{
						try
						{
							Account checkingUserAccountName = new Account(userName);
							string checkingUserName = checkingUserAccountName.UserName;
							// For a UPN-format name, the account's domain is asked for the
							// sAMAccountName before the group lookup. If the query does not
							// produce one, checkingUserName is whatever the out parameter returns.
							if (checkingUserAccountName.Format == AccountFormat.Upn)
							{
								Singleton<sAMAccountNameResolver>.Instance.TryQuerySAMAccountName(checkingUserAccountName.Domain, userName, out checkingUserName);
							}
							// Any listed group SID, written with the SID prefix used by the
							// template, grants the right through group membership.
							IList<string> memberOf = Singleton<ActiveDirectoryServices.MembershipResolver>.Instance.GetGroupsSids(domainDN, checkingUserName);
							foreach (string adminSID in memberOf)
							{
								if (data_hash.Contains(MsaudpolApplier.SID + adminSID))
								{
									exists = true;
									break;
								}
							}

						}
						catch (Exception e)
						{
							Trace.TraceError("First Pass Error: [{0}] Second Pass Error: [{1}]", userName, e.ToString());
						}
					}
				}
				catch (Exception e)
				{
					Trace.TraceWarning("First Pass Error: [{0}] Second Pass Error: [{1}]", userName, e.ToString());
				}
			}
			#endregion
			// The display value lists every entry of the template, not only the matched one, with
			// domain SIDs turned into account names.
			result.ManageAuditingAndSecurityLog = exists;
			result.ManageAuditingAndSecurityLogValue = ConvertSIDValuesToNames(data);
		}

		/// <summary>
		/// Returns true only when the template was written successfully. It returns false without
		/// adding to Errors when the result already has FlagException set or the file was not read
		/// as Unicode.
		/// </summary>
		public bool AutoSetAuditPolicySettings(AuditPolicyResult apr, string UserName, System.Collections.ArrayList Errors)
		{
			bool returnValue = false;
			if (!apr.FlagException && apr.PolicyDataFile.Read_Success && apr.PolicyDataFile.Is_Unicode)
			{
				try
				{
					#region Audit account management
					// The template value is read again here rather than taken from the result, so
					// the file's current content decides what is written.
					if (!apr.AuditAccountManagement)
					{
						string _value = apr.PolicyDataFile.GetValue(MsaudpolApplier.SectionRegistryValuesSign, MsaudpolApplier.AuditPolicyChangeAuditManageAccountsPath, string.Empty);
						// An absent value or 'no auditing' is replaced by success-only auditing.
						if (string.IsNullOrEmpty(_value))
						{
							apr.PolicyDataFile.SetValue(MsaudpolApplier.SectionRegistryValuesSign, MsaudpolApplier.AuditPolicyChangeAuditManageAccountsPath, DomainControllerPolicyXmlFile.AllowSuccess);
							apr.AuditAccountManagement = true;
							apr.AuditAccountManagementNewValue = ADCR_AuditResourcesUI.PolicySuccess;
							apr.IsSetAuditAccountManagement = true;
						}
						else
						{
							if (_value == DomainControllerPolicyXmlFile.DenyAll)
							{
								apr.PolicyDataFile.SetValue(MsaudpolApplier.SectionRegistryValuesSign, MsaudpolApplier.AuditPolicyChangeAuditManageAccountsPath, DomainControllerPolicyXmlFile.AllowSuccess);
								apr.AuditAccountManagement = true;
								apr.AuditAccountManagementNewValue = ADCR_AuditResourcesUI.PolicySuccess;
								apr.IsSetAuditAccountManagement = true;
							}
							// A value that already audits success is not rewritten; only the
							// result is marked.
							if (_value == DomainControllerPolicyXmlFile.AllowSuccess)
							{
								if (!apr.AuditAccountManagement)
								{
									apr.AuditAccountManagementNewValue = ADCR_AuditResourcesUI.PolicySuccess;
									apr.IsSetAuditAccountManagement = true;
								}
								apr.AuditAccountManagement = true;
							}
							if (_value == DomainControllerPolicyXmlFile.AllowSucessFailure)
							{
								if (!apr.AuditAccountManagement)
								{
									apr.AuditAccountManagementNewValue = ADCR_AuditResourcesUI.PolicySuccessFailure;
									apr.IsSetAuditAccountManagement = true;
								}
								apr.AuditAccountManagement = true;
							}
							// Failure-only is widened to success and failure so that existing
							// failure auditing is kept.
							if (_value == DomainControllerPolicyXmlFile.AllowFailure)
							{
								apr.PolicyDataFile.SetValue(MsaudpolApplier.SectionRegistryValuesSign, MsaudpolApplier.AuditPolicyChangeAuditManageAccountsPath, DomainControllerPolicyXmlFile.AllowSucessFailure);
								apr.AuditAccountManagement = true;
								apr.AuditAccountManagementNewValue = ADCR_AuditResourcesUI.PolicySuccessFailure;
								apr.IsSetAuditAccountManagement = true;
							}
						}
					}
					#endregion
					#region Audit Directory Service Access
					// Same decisions as the account management block, applied to the directory
					// service access path.
					if (!apr.AuditDirectoryServiceAccess)
					{
						string _value = apr.PolicyDataFile.GetValue(MsaudpolApplier.SectionRegistryValuesSign, MsaudpolApplier.AuditPolicyChangeAuditDsAccessPath, string.Empty);
						if (string.IsNullOrEmpty(_value))
						{
							apr.PolicyDataFile.SetValue(MsaudpolApplier.SectionRegistryValuesSign, MsaudpolApplier.AuditPolicyChangeAuditDsAccessPath, DomainControllerPolicyXmlFile.AllowSuccess);
							apr.AuditDirectoryServiceAccess = true;
							apr.AuditDirectoryServiceAccessNewValue = ADCR_AuditResourcesUI.PolicySuccess;
							apr.IsSetAuditDirectoryServiceAccess = true;
						}
						else
						{
							if (_value == DomainControllerPolicyXmlFile.DenyAll)
							{
								apr.PolicyDataFile.SetValue(MsaudpolApplier.SectionRegistryValuesSign, MsaudpolApplier.AuditPolicyChangeAuditDsAccessPath, DomainControllerPolicyXmlFile.AllowSuccess);
								apr.AuditDirectoryServiceAccess = true;
								apr.AuditDirectoryServiceAccessNewValue = ADCR_AuditResourcesUI.PolicySuccess;
								apr.IsSetAuditDirectoryServiceAccess = true;
							}
							if (_value == DomainControllerPolicyXmlFile.AllowSuccess)
							{
								if (!apr.AuditDirectoryServiceAccess)
								{
									apr.AuditDirectoryServiceAccessNewValue = ADCR_AuditResourcesUI.PolicySuccess;
									apr.IsSetAuditDirectoryServiceAccess = true;
								}
								apr.AuditDirectoryServiceAccess = true;
							}
							if (_value == DomainControllerPolicyXmlFile.AllowSucessFailure)
							{
								if (!apr.AuditDirectoryServiceAccess)
								{
									apr.AuditDirectoryServiceAccessNewValue = ADCR_AuditResourcesUI.PolicySuccessFailure;
									apr.IsSetAuditDirectoryServiceAccess = true;
								}
								apr.AuditDirectoryServiceAccess = true;
							}
							if (_value == DomainControllerPolicyXmlFile.AllowFailure)
							{
								apr.PolicyDataFile.SetValue(MsaudpolApplier.SectionRegistryValuesSign, MsaudpolApplier.AuditPolicyChangeAuditDsAccessPath, DomainControllerPolicyXmlFile.AllowSucessFailure);
								apr.AuditDirectoryServiceAccess = true;
								apr.AuditDirectoryServiceAccessNewValue = ADCR_AuditResourcesUI.PolicySuccessFailure;
								apr.IsSetAuditDirectoryServiceAccess = true;
							}
						}
					}
					#endregion
					#region Manage Auditing And Security Log
					// Edits the user right in memory; nothing reaches disk until WriteFile below.
					operateManageAuditingAndSecurityLog(apr, UserName);
					#endregion
					// A single write covers all three edits, so a write failure leaves none of
					// them saved and the IsSet flags on the result may not match the file.
					apr.PolicyDataFile.WriteFile();
					if (apr.PolicyDataFile.Write_Success)
					{
						returnValue = true;
					}
					else
					{
						// Errors receives the same text that is stored on the result, so the
						// Errors list must not be null when a write fails or an exception occurs.
						apr.Error = apr.PolicyDataFile.Error;
						Errors.Add(apr.Error);
					}
				}
				catch (System.Exception e)
				{
					// An exception in any step also sets FlagException, so a later call for the
					// same result does nothing.
					System.Diagnostics.Trace.TraceError(System.String.Format(ADCR_AuditResourcesUI.AuditPolicyAdjustingError, e.Message));
					System.Diagnostics.Trace.TraceError("StackTrace: " + e.StackTrace);
					apr.FlagException = true;
					apr.Error = System.String.Format(ADCR_AuditResourcesUI.AuditPolicyAdjustingError, e.Message);
					Errors.Add(apr.Error);
				}
			}
			return returnValue;
		}
		/// <summary>
		/// Adds userName to the 'Manage auditing and security log' user right when the check did
		/// not find it there. The name is stored as its SID when it can be translated, and as the
		/// plain name otherwise.
		/// </summary>
		void operateManageAuditingAndSecurityLog(AuditPolicyResult result, string userName)
		{
			if (!result.ManageAuditingAndSecurityLog)
			{
				// We must to convert userName to SID
				string sid = string.Empty;
				// sid starts as the plain name and is replaced by the SID string only when
				// translation succeeds. The entry built below therefore gets the SID prefix only
				// in that case.
				sid = userName;
				IdentityReference sidIdentityReference = null;
				if (!string.IsNullOrEmpty(sid))
				{
					try
					{
						sidIdentityReference = (new NTAccount(sid)).Translate(typeof(SecurityIdentifier));
						if (sidIdentityReference != null)
						{
							if (!String.IsNullOrEmpty(sidIdentityReference.Value))
							{
								sid = sidIdentityReference.Value;
							}
						}
					}
					catch (Exception) { }
				}
				// End converting
				string entry = (sidIdentityReference != null && sid == sidIdentityReference.Value) ? MsaudpolApplier.SID + sid : sid;
				string data = result.PolicyDataFile.GetValue(MsaudpolApplier.UserRightsSign, MsaudpolApplier.ManageAuditingAndSecurityLogPath, string.Empty);
				// An empty right is set to the user's single entry. A value that starts with the
				// built-in domain prefix is always written with the SID prefix.
				if (string.IsNullOrEmpty(data))
				{
					// ManageAuditingAndSecurityLogPath
					if (sid.StartsWith("S-1-5-32"))
					{
						result.PolicyDataFile.SetValue(MsaudpolApplier.UserRightsSign, MsaudpolApplier.ManageAuditingAndSecurityLogPath, MsaudpolApplier.SID + sid);
						result.ManageAuditingAndSecurityLog = true;
						result.ManageAuditingAndSecurityLogNewValue = MsaudpolApplier.SID + sid;
						result.ManageAuditingAndSecurityLogNewValue = ConvertSIDValuesToNames(result.ManageAuditingAndSecurityLogNewValue);
					}
					else
					{
						result.PolicyDataFile.SetValue(MsaudpolApplier.UserRightsSign, MsaudpolApplier.ManageAuditingAndSecurityLogPath, entry);
						result.ManageAuditingAndSecurityLog = true;
						result.ManageAuditingAndSecurityLogNewValue = entry;
						result.ManageAuditingAndSecurityLogNewValue = ConvertSIDValuesToNames(result.ManageAuditingAndSecurityLogNewValue);
					}
					result.IsSetManageAuditingAndSecurityLog = true;
					return;
				}
				// Built-in group SIDs are tested by substring against the raw value, and are
				// prepended when not found.
				if (sid.StartsWith("S-1-5-32"))
				{
					if (!data.Contains(MsaudpolApplier.SID + sid))
					{
						result.PolicyDataFile.SetValue(MsaudpolApplier.UserRightsSign, MsaudpolApplier.ManageAuditingAndSecurityLogPath, MsaudpolApplier.SID + sid + "," + data);
						result.ManageAuditingAndSecurityLog = true;
						result.ManageAuditingAndSecurityLogNewValue = MsaudpolApplier.SID + sid + "," + data;
						result.ManageAuditingAndSecurityLogNewValue = ConvertSIDValuesToNames(result.ManageAuditingAndSecurityLogNewValue);
						result.IsSetManageAuditingAndSecurityLog = true;
						return;
					}
					if (result.ManageAuditingAndSecurityLog)
					{
						result.ManageAuditingAndSecurityLogNewValue = MsaudpolApplier.SID + sid + "," + data;
						result.ManageAuditingAndSecurityLogNewValue = ConvertSIDValuesToNames(result.ManageAuditingAndSecurityLogNewValue);
						result.IsSetManageAuditingAndSecurityLog = true;
					}
					result.ManageAuditingAndSecurityLog = true;
				}
				else
				{
					// Other entries are compared as whole comma-separated tokens and prepended
					// when absent. For example, when data is "A,B" and entry is E, the new value
					// is "E,A,B".
					if (!new List<string>(data.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)).Contains(entry))
					{
						result.PolicyDataFile.SetValue(MsaudpolApplier.UserRightsSign, MsaudpolApplier.ManageAuditingAndSecurityLogPath, entry + "," + data);
						result.ManageAuditingAndSecurityLog = true;
						result.ManageAuditingAndSecurityLogNewValue = entry + "," + data;
						result.ManageAuditingAndSecurityLogNewValue = ConvertSIDValuesToNames(result.ManageAuditingAndSecurityLogNewValue);
						result.IsSetManageAuditingAndSecurityLog = true;
						return;
					}
					if (result.ManageAuditingAndSecurityLog)
					{
						result.ManageAuditingAndSecurityLogNewValue = sid + "," + data;
						result.ManageAuditingAndSecurityLogNewValue = ConvertSIDValuesToNames(result.ManageAuditingAndSecurityLogNewValue);
						result.IsSetManageAuditingAndSecurityLog = true;
					}
					result.ManageAuditingAndSecurityLog = true;
				}
			}
		}

		/// <summary>
		/// Parses a value of an audit logging policy and converts it into strings of a user-readable form
		/// </summary>
		/// <param name="data"> Value of the logging policy to parse </param>
		/// <param name="error"> Returns true if success events are audited </param>
		/// <param name="textStatus"> Textual description of the policy</param>
		void CheckAuditPolicy(string data, ref bool error, ref string textStatus)
		{
			// Checking policy status

			if (String.IsNullOrEmpty(data))
				{
					error = false;
					textStatus = ADCR_AuditResourcesUI.PolicyNotDefined;
					return;
				}

				// A value that matches none of the four constants leaves error and textStatus as
				// the caller passed them.
				if (data == DomainControllerPolicyXmlFile.DenyAll)
				{
					// No auditing
					error = false;
					textStatus = ADCR_AuditResourcesUI.PolicyNoauditing;
				}
				if (data == DomainControllerPolicyXmlFile.AllowSuccess)
				{
					// Success
					error = true;
					textStatus = ADCR_AuditResourcesUI.PolicySuccess;
				}
				if (data == DomainControllerPolicyXmlFile.AllowFailure)
				{
					// Failure
					error = false;
					textStatus = ADCR_AuditResourcesUI.PolicyFailure;
				}
				if (data == DomainControllerPolicyXmlFile.AllowSucessFailure)
				{
					// Success, Failure
					error = true;
					textStatus = ADCR_AuditResourcesUI.PolicySuccessFailure;
				}
		}

		/// <summary>
		/// Turns a comma-separated user-rights value into display text. Each item that starts with
		/// the SID prefix followed by a domain or machine SID is translated to an account name.
		/// Every other item, and any item whose translation fails, is kept as written.
		/// </summary>
		string ConvertSIDValuesToNames(string policyValue)
		{
			string html = String.Empty;

			try
			{
				// Empty items are kept here, so the item order and count in the output match the
				// input.
				string[] hash = policyValue.Split(new Char[] { ',' });

				for (int i = 0; i < hash.Length; i++)
				{
					string item = hash[i];

					if (item.StartsWith("*S-1-5-21"))
					{
						try
						{

							// Strips the leading prefix character before parsing the SID, then
							// resolves it to a DOMAIN\name style account.
							item = (new SecurityIdentifier(item.Remove(0, 1))).Translate(typeof(NTAccount)).Value;
						}
						catch (Exception) { }
					}

					hash[i] = item;
				}

				foreach (string h in hash)
				{
					html += (h + "," );
				}

				// Drops the separator added after the last item, so "x,y" comes back as "x,y" and
				// not "x,y,".
				if (html.EndsWith(","))
				{
					html = html.Remove(html.Length - 1, 1);
				}
				return html;
			}
			catch (System.Exception) { }
			// Reached only when splitting or joining throws, for example on a null value; the
			// input is then returned unchanged.
			return policyValue;
		}
	}
}
