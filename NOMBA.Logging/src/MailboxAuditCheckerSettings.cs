// Part of NOMBA.Logging, lost from the decompiled tree and written from their one caller
// (MailboxAuditChecker): the run's arguments, the connection's retry defaults and the folder of the
// NOMBA settings file. Only the members it calls.
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

/// <summary>The Exchange host a run audits, the account it connects with and its Get-Mailbox page size.</summary>
internal sealed class CommandLineArguments
{
    private readonly string serviceHost, serviceUser, userName, password;
    private readonly uint timeout;

    public CommandLineArguments(string serviceHost, string serviceUser, string userName, string password, uint timeout)
    {
        this.serviceHost = serviceHost;
        this.serviceUser = serviceUser;
        this.userName = userName;
        this.password = password;
        this.timeout = timeout;
    }

    public string GetServiceHost() => serviceHost;
    /// <summary>Passed to MailboxEnumerator.GetMailboxes as its database name.</summary>
    public string GetServiceUser() => serviceUser;
    public string GetUserName() => userName;
    public string GetPassword() => password;
    public uint GetTimeout() => timeout;
}

/// <summary>The retry defaults of a PowerShell connection (those of PowershellConnection's own: 3 tries, 60 s apart, 30 s spread).</summary>
internal static class IntervalDefaults
{
    public static int GetAttemptLimit() => 3;
    public static int GetMinuteInterval() => 60;
    public static int GetHalfMinuteInterval() => 30;
}

internal static class ConfigurationService
{
    /// <summary>The Audit Archive folder configured in the store (where the NOMBA settings file stands).</summary>
    public static string GetArchivePath()
    {
        var archive = new AuditArchiveSettings();
        CommonSettingsUpdater.UpdateAuditArchiveConfiguration(ConfigServerFactory.GetInstance(), archive);
        return archive.Path;
    }
}
