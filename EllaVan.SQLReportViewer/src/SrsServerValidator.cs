using System;
using System.Collections.Generic;
using EllaVanLib.SRS;
using sessioninterfaces.Common;

/// <summary>
/// Serves as a caching system for connecting to the report server and checking
/// </summary>
sealed class SrsServerValidator : Singleton<SrsServerValidator>
{
	/// <summary>
	/// Keyed by web service URI as an exact, case-sensitive string. The value holds the error
	/// message (empty on success) and whether validation passed.
	/// </summary>
	Dictionary<string, KeyValuePair<string, bool>> ServerValidationResult = new Dictionary<string, KeyValuePair<string, bool>>();

	protected SrsServerValidator()
	{

	}

	/// <summary>
	/// Returns true if the specified report service is a valid SRS
	/// </summary>
	/// <param name="webserviceURI">Web service URI</param>
	/// <param name="errorMsg">Validation error message</param>
	/// <returns></returns>
	public bool TryValidateServer(string webserviceURI, out string errorMsg)
	{
		return ValidateAndCache(webserviceURI, false, out errorMsg);
	}

	/// <summary>
	/// Returns true if the specified report service is a valid SRS
	/// </summary>
	/// <param name="webserviceURI">Web service URI</param>
	/// <param name="forceRevalidation">If cache should be revalidated</param>
	/// <param name="msg">Validation error message</param>
	/// <returns></returns>
	public bool ValidateAndCache(string webserviceURI, bool forceRevalidation, out string msg)
	{
		bool bResult = true;			
		msg = string.Empty;

		// Failures are cached too, so a server that failed is not contacted again until
		// forceRevalidation is set.
		if (!ServerValidationResult.ContainsKey(webserviceURI) || forceRevalidation)
		{
			try
			{
				if (forceRevalidation)
				{
					// Without this removal, the Add in finally would throw on the existing key.
					ServerValidationResult.Remove(webserviceURI);
				}

				SRS_Util Sqlrs = new SRS_Util();
				
				Sqlrs.Connect(webserviceURI);
				Sqlrs.ValidateServer();
			}
			catch (Exception ex)
			{
				bResult = false;
				msg = ex.Message;							
			}
			finally
			{
				// Runs in finally so the outcome is recorded whether validation succeeded or
				// threw.
				ServerValidationResult.Add(webserviceURI, new KeyValuePair<string, bool>(msg, bResult));					
			}
			
		}
		else
		{
			msg = ServerValidationResult[webserviceURI].Key;
			bResult = ServerValidationResult[webserviceURI].Value;
		}

		return bResult;
	}

}
