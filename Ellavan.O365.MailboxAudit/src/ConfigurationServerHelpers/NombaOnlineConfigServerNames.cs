/*
 * Node and attribute names used to read Nomba settings from the configuration server; the three
 * cloud account names come from CustomCmdlets resources.
 */
namespace Ellavan.O365.MailboxAudit.ConfigurationServerHelpers
{
  using Resources = Ellavan.O365.ExchangeOnlineResources.CustomPowershell;

  internal class NombaOnlineConfigServerNames
  {
    public static readonly string CloudAccountInfo = Resources.CustomCmdlets.CloudAccountInfo;
    public static readonly string CloudAccountInfoUserName = Resources.CustomCmdlets.CloudAccountUserNameProperty;
    public static readonly string CloudAccountInfoPassword = Resources.CustomCmdlets.CloudAccountPasswordProperty;

    public static readonly string NombaNodeName = "Nomba";
    public static readonly string NombaEnable = "Enabled";
    
    public static readonly string NonOwnerSummaryAsCsv = "NonOwnerSummaryAsCsv";
    public static readonly string CompressCsv = "CompressCsv";

    public static readonly string MailboxOwnersNotificationNodeName = "MailboxOwnersNotificationSettings";

    /// <summary>
    /// Reuses "Enabled", but it is read from the owner notification node rather than the Nomba
    /// node.
    /// </summary>
    public static readonly string MailboxOwnersNotificationEnabled = NombaEnable;
    public static readonly string NotifyOnlySelectedMailboxOwners = "OnlyIfOwnerSelected";

    public static readonly string NombaNotificationSelectedMailboxOwners = "NombaNotificationSelectedMailboxOwnersInformation";

    public static readonly string MaxCollectEvents = "MaxCollectEvents";
    public static readonly string ExtendedLogging = "ExtendedLogging";

    /// <summary>
    /// Values must match the stored keys exactly, so their spelling stays as written.
    /// </summary>
    public static readonly string ThrottlingSettingsNodeName = "ThrottlingManagment";

    public static readonly string Coefficient = "BackOfCoefficent";
    public static readonly string InitialTimeout = "InitialBackOfRequestTimeout";
    public static readonly string IncreaseStep = "IncreaseTimeoutStep";
  }
}
