namespace Ellavan.O365.AzureAd.ManagementApi.Converter
{
    /// <summary>
    /// Decides how the origin and organization of an event are resolved.
    /// </summary>
    public enum ExchangeEventOrigin
    {
        /// <summary>
        /// The event comes from Exchange Online. The OriginatingServer anomaly should call topology resolver to get the origin.
        /// </summary>
        ExchangeOnline,

        /// <summary>
        /// The event comes from Nomba host. His deploy centers etc ar in Nomba not in Microsoft data centers.
        /// No other means of origin determination (such as GuidOrigin) may be used, because they point to the cloud, not to this specific organization.
        /// No organization name can be resolved since Microsoft organization doen't matter in this case
        /// </summary>
        Nomba,

        /// <summary>
        /// The AzureAD event. Organization name can be determined by the GUID of the organziation.
        /// </summary>
        Azure,

        /// <summary>
        /// No idea what is the type of event
        /// </summary>
        Other,

        // The names 113 and 114 give the same origins: administrator events are Exchange Online's,
        // mailbox (OWA, management API mailbox audit) events NOMBA's. Aliases.
        Admin = ExchangeOnline,
        AdminAuditLog = ExchangeOnline,
        AdministratorEvents = ExchangeOnline,
        Owa = Nomba,
        MailboxEvents = Nomba,
        Maapi = Nomba
    }
}
