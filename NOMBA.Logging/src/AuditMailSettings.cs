/*
 * Holds audit mail notification settings (an enabled flag, send-on-error and send-on-success
 * flags, and a recipient list) and passes the base settings type a fixed GUID.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

public sealed class AuditMailSettings : AuditSystemCommonSettings
{
    private static string settingsIdString = "{DE082613-3EB2-4F75-AB84-79E73E8A5F16}";
    /// <summary>
    /// Parsed once and given to the base constructor, so every instance carries the same
    /// identifier.
    /// </summary>
    public static readonly Guid SettingsId = new Guid(settingsIdString);
    private bool sendOnError = false;
    private bool sendOnSuccess = false;
    private List<MailAddressInfo> mailAddresses = null;
    private bool isEnabled = false;
    public AuditMailSettings()
      : base(SettingsId)
    {
        // Starts with an empty list, so the getter returns a list rather than null after
        // construction.
        this.SetMailAddresses(new List<MailAddressInfo>());
    }

    public bool GetSendOnError()
    {
        return this.sendOnError;
    }

    public void SetSendOnError(bool value)
    {
        this.sendOnError = value;
    }

    public bool GetSendOnSuccess()
    {
        return this.sendOnSuccess;
    }

    public void SetSendOnSuccess(bool value)
    {
        this.sendOnSuccess = value;
    }

    public List<MailAddressInfo> GetMailAddresses()
    {
        // Returns the stored list itself, so adding to it changes these settings.
        return this.mailAddresses;
    }
    
    public void SetMailAddresses(List<MailAddressInfo> value)
    {
        this.mailAddresses = value;
    }

    public bool GetIsEnabled()
    {
        return this.isEnabled;
    }

    public void SetIsEnabled(bool value)
    {
        this.isEnabled = value;
    }
}
