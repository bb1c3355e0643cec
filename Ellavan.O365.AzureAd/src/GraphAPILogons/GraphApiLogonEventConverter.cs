/*
 * Turns one Graph API sign-in event into an AzureAdChange logon record. Convert fills in the fixed
 * object type and paths, and takes the initiator from the user principal name, or the display name
 * when that is null. It picks a succeeded or failed action from the success flag and appends named
 * LogonProperty entries in a fixed order. GetGeoInfo builds the location text, and GetWrkstName
 * combines it with the IP address into a workstation label. Any exception during conversion is
 * traced and turns the result into null.
 */
using Ellavan.O365.AzureAdAuditDataModel;
using System;
using System.Diagnostics;

namespace Ellavan.O365.AzureAd.GraphApiLogons
{
  public static class GraphApiLogonEventConverter
  {
    /// <summary>
    /// Joins country, state and city with "; ", skipping empty parts, so country "X", no state and
    /// city "Z" give "X; Z". A null event gives an empty string.
    /// </summary>
    private static string GetGeoInfo(GraphApiLogonEvent e)
    {
      string geoText = e?.GeoLocationCountry ?? string.Empty;
      if (!string.IsNullOrEmpty(e?.GeoLocationState))
        geoText += (geoText.Length > 0 ? "; " : string.Empty) + e?.GeoLocationState;
      if (!string.IsNullOrEmpty(e?.GeoLocationCity))
        geoText += (geoText.Length > 0 ? "; " : string.Empty) + e?.GeoLocationCity;
      return geoText;
    }

    /// <summary>
    /// Adds the property only when it has a value, so optional fields are simply absent from the
    /// list.
    /// </summary>
    private static void AddLogonProperty(AzureAdChange e, string propName, string propValue)
    {
      if (string.IsNullOrEmpty(propValue))
        return;
      e.LogonInfo.Properties.Add(new LogonProperty()
      {
        IntName = propName,
        Value = propValue
      });
    }

    /// <summary>
    /// Always adds the property, leaving Value unset when the input is null or empty, so the name
    /// is present either way.
    /// </summary>
    private static void AddLogonPropertyAllowEmpty(AzureAdChange e, string propName, string propValue)
    {
      if (string.IsNullOrEmpty(propValue))
      {
        e.LogonInfo.Properties.Add(new LogonProperty()
        {
          IntName = propName
        });
      }
      else
      {
        e.LogonInfo.Properties.Add(new LogonProperty()
        {
          IntName = propName,
          Value = propValue
        });
      }
    }

    public static AzureAdChange Convert(GraphApiLogonEvent logonEv)
    {
      string geoInfo;
      string workstationName;
      // Created before the try so the catch can replace it with null rather than return a
      // half-filled record.
      AzureAdChange azureAdChange = new AzureAdChange();
      try
      {
        azureAdChange.ObjectType = "Logon";
        azureAdChange.ObjectPath = "https://microsoft.com";
        azureAdChange.Subject.OriginatingServer = "https://microsoft.com";
        // A null event throws here, and the catch turns that into a null result.
        azureAdChange.Subject.Initiator = logonEv.UserPrincipalName ?? logonEv.UserDisplayName;
        azureAdChange.Subject.ModificationTime = logonEv.SigninDateTime;
        azureAdChange.Action = logonEv.LoginStatusSuccess ? ActionType.AzureLogonSucceeded : ActionType.AzureLogonFailed;
        geoInfo = GraphApiLogonEventConverter.GetGeoInfo(logonEv);
        // The geo text is computed once and reused both in the workstation label and in the "Geo"
        // property below.
        workstationName = GraphApiLogonEventConverter.GetWrkstName(geoInfo, logonEv.IpAddress);
        // When there is neither geo text nor IP, no NetworkInfo entry is added at all.
        if (!string.IsNullOrEmpty(workstationName))
          azureAdChange.Subject.NetworkInfo.Add(new NetworkInfo()
          {
            Workstation = workstationName
          });
        GraphApiLogonEventConverter.AddLogonPropertyAllowEmpty(azureAdChange, "IPAddress", logonEv.IpAddress);
        GraphApiLogonEventConverter.AddLogonPropertyAllowEmpty(azureAdChange, "ResourceDisplayName", logonEv.AppDisplayName);
        GraphApiLogonEventConverter.AddLogonPropertyAllowEmpty(azureAdChange, "DeviceInformation", logonEv.DeviceInformation);
        GraphApiLogonEventConverter.AddLogonPropertyAllowEmpty(azureAdChange, "Geo", geoInfo);
        GraphApiLogonEventConverter.AddLogonPropertyAllowEmpty(azureAdChange, "Latitude", logonEv.Latitude);
        GraphApiLogonEventConverter.AddLogonPropertyAllowEmpty(azureAdChange, "Longitude", logonEv.Longitude);
        // The MFA text has three outcomes: "required" when MfaRequired is set, otherwise a wording
        // that depends on whether the sign-in succeeded.
        string mfaRequiredText = "required";
        string mfaNotRequiredText = logonEv.LoginStatusSuccess ? "not required for successful login" : "May be required for non-successful login";
        azureAdChange.LogonInfo.Properties.Add(new LogonProperty()
        {
          IntName = "MFA",
          Value = logonEv.MfaRequired ? mfaRequiredText : mfaNotRequiredText
        });
        // The error code is always recorded as text, even on successful sign-ins.
        azureAdChange.LogonInfo.Properties.Add(new LogonProperty()
        {
          IntName = "ExtendedCode",
          Value = logonEv.SigninErrorCode.ToString()
        });
        GraphApiLogonEventConverter.AddLogonProperty(azureAdChange, "MFAMethod", logonEv.MfaAuthMethod);
        GraphApiLogonEventConverter.AddLogonProperty(azureAdChange, "MFAMethodDetail", logonEv.MfaAuthDetail);
        GraphApiLogonEventConverter.AddLogonProperty(azureAdChange, "MFAResult", logonEv.MfaResult);
        GraphApiLogonEventConverter.AddLogonProperty(azureAdChange, "FailureReason", logonEv.FailureReason);
      }
      catch (Exception ex)
      {
        Trace.TraceInformation("[AZURE AD ERROR] Error converting signin event to azuraeAdChange " + ex?.ToString());
        // Callers treat null as "skip this event".
        azureAdChange = null;
      }
      return azureAdChange;
    }

    private static string GetWrkstName(string originState, string currIp)
    {
      if (!string.IsNullOrEmpty(originState) && !string.IsNullOrEmpty(currIp))
        return currIp + " (" + originState + ")";
      if (!string.IsNullOrEmpty(originState))
        return "(" + originState + ")";
      if (!string.IsNullOrEmpty(currIp))
        return currIp ?? string.Empty;
      return string.Empty;
    }
  }
}
