/*
 * Finds an Exchange 2010 server that accepts a PowerShell session for a forest. It first tries the
 * servers stored by the records manager, then the forest's Exchange 2010 servers from the Exchange
 * configuration, both passed through the forest's omit filter. A server found only in the second
 * pass is saved back through the records manager. The caller's error list is shared and gets a
 * message when no server is found or the validator reports that the server is not in the attribute
 * audit list. The result is the server FQDN, or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.ADA.Common.Properties;
using Ellavan.Common.Powershell;

namespace Ellavan.ADA.Common.ActiveDirectoryServices
{
	public class AALConnectionManager
	{
		private readonly string _user;

		private readonly SecureString _pwd;

		private readonly string _forestName;

		/// <summary>
		/// Same list object the caller passed in, so messages added here are visible to the caller.
		/// </summary>
		private List<string> _errors;

		/// <summary>
		/// Built from this instance's forest name.
		/// </summary>
		private readonly OmitExchangeServerListRecordFilter _omittedServerFilter;

		public AALConnectionManager(string forestName, string user, SecureString pwd, List<string> errors)
		{
			_user = user;
			_pwd = pwd;
			_errors = errors;
			_forestName = forestName;
			_omittedServerFilter = new OmitExchangeServerListRecordFilter2010(forestName);
		}

		/// <summary>
		/// Any failure during the search is traced and rethrown wrapped in a new Exception whose
		/// message is the resource text plus the original message.
		/// </summary>
		public string GetAALValidPowerShellServer(IConnectionObjectValidator validator, IConnectionCreator connectionCreator, IRecordsManager recordsManager)
		{
			PowerShellSession validConnection = null;
			bool saveFoundServer = true;
			bool isInAttributeAuditList = true;
			try
			{
				// FindAll keeps only the stored servers for which the omit filter's Filter returns
				// true.
				List<string> serversFQDN = FilterData(recordsManager.LoadData(), _omittedServerFilter);
				if (FindValidPowerShellSessionAndIsInAttributeAuditList(validator, connectionCreator, serversFQDN, out validConnection, out isInAttributeAuditList))
				{
					// A hit among saved servers needs no new save, so saveFoundServer stops the SaveData call
					// below.
					saveFoundServer = false;
				}
				else if (!FindValidPowerShellSessionAndIsInAttributeAuditList(validator, connectionCreator, GetExchange2010ServersFQDN(_forestName), out validConnection, out isInAttributeAuditList))
				{
					// Only a warning is traced here; the error message is added further down, once
					// validConnection is found to be null.
					Trace.TraceWarning(Properties.Resources.CantFind2010ServerForAALUpdateOperation);
				}
				// Both conditions hold only when the first pass failed and the second pass found a
				// server.
				if (saveFoundServer && validConnection != null)
				{
					recordsManager.SaveData(new List<string> { validConnection.ServerFQDN });
				}
			}
			catch (Exception ex)
			{
				// This also catches ExecutionPolicyValidationException rethrown by the search, and
				// in that case nothing is added to _errors.
				Trace.TraceError("{0} - {1}", Properties.Resources.STR_EXCHANGE_SERVER_VALIDATION_FAILED, ex.ToString());
				throw new Exception(string.Format("{0} - {1}", (object)Properties.Resources.STR_EXCHANGE_SERVER_VALIDATION_FAILED, (object)ex.Message), ex);
			}
			// isInAttributeAuditList holds the value left by the last search call that ran, and it
			// can come from a server that was rejected.
			if (validConnection == null || !isInAttributeAuditList)
			{
				_errors.Add(string.Format(Properties.Resources.STR_EXCHANGE2010_ORGANIZATION_AAL_NOT_CONFIGURED, (object)Singleton<Exchange2010Info>.Instance.GetExchangeOrganizationName(_forestName)));
			}
			if (validConnection != null)
			{
				return validConnection.ServerFQDN;
			}
			return string.Empty;
		}

		private List<string> FilterData(List<string> list, IFilter<string> filter)
		{
			return list.FindAll((string item) => filter.Filter(item));
		}

		/// <summary>
		/// Walks the list in order and stops at the first usable server. A session already in the
		/// AALValidPowerShellSessionCreator cache counts as valid without being validated again,
		/// and isInAttributeAuditList then stays true. Otherwise a new session is created and
		/// cached, then validated. If validation fails, the session is removed from the cache and
		/// the next server is tried. A null or empty list returns false.
		/// </summary>
		private bool FindValidPowerShellSessionAndIsInAttributeAuditList(IConnectionObjectValidator validator, IConnectionCreator connectionCreator, List<string> serversFQDN, out PowerShellSession validConnection, out bool isInAttributeAuditList)
		{
			string text = null;
			validConnection = null;
			isInAttributeAuditList = true;
			if (serversFQDN != null && serversFQDN.Count > 0)
			{
				foreach (string item in serversFQDN)
				{
					text = item;
					PowerShellSession value = null;
					if (!Singleton<AALValidPowerShellSessionCreator>.Instance.TryGetConnectionFromCache(text, out value) || value == null)
					{
						try
						{
							value = connectionCreator.CreateConnection(text, _user, _pwd);
							connectionCreator.AddConnectionToCache(text, value);
							if (validator.ValidateConnection(text, _user, _pwd, out isInAttributeAuditList))
							{
								validConnection = value;
								return true;
							}
							connectionCreator.RemoveConnectionFromCache(text);
						}
						catch (ExecutionPolicyValidationException)
						{
							// An execution-policy failure ends the whole search and is not treated
							// as one bad server.
							throw;
						}
						catch (Exception)
						{
							// Any other error drops this server's cached session and moves on to
							// the next server.
							connectionCreator.RemoveConnectionFromCache(text);
						}
					}
					else
					{
						validConnection = value;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the FQDN of each catalog entry that passes both filters in ServerCatalogs.
		/// </summary>
		public static List<string> GetExchange2010ServersFQDN(string domainName)
		{
			List<string> list = new List<string>();
			foreach (ServerCatalog item in ServerCatalogs(domainName))
			{
				ServerCatalog serverCatalog = item;
				list.Add(serverCatalog.ServerFQDN);
			}
			return list;
		}

		public static List<ServerCatalog> ServerCatalogs(string domainName)
		{
			// With AndOperation, a server must pass both the Exchange 2010 filter and the forest's
			// omit filter to be kept.
			CompositeFilter<ServerCatalog, AndOperation> compositeFilter = new CompositeFilter<ServerCatalog, AndOperation>(() => new AndOperation());
			compositeFilter.Add(new Exchange2010Filter());
			compositeFilter.Add(new OmitExchangeServerListRecordFilter2010(domainName));
			List<ServerCatalog> forestExchangeServers = Singleton<ExchangeConfiguration>.Instance.GetForestExchangeServers(domainName, compositeFilter);
			return forestExchangeServers;
		}
	}
}
