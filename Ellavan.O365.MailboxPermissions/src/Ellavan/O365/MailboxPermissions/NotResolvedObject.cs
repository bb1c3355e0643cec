/*
 * Data-contract Exchange object with a Guid Id, whose Name reads and writes the inherited Identity
 * property.
 */
using System;
using System.Runtime.Serialization;
using Ellavan.ADA.ExchangeServer;

namespace Ellavan.O365.MailboxPermissions
{
    [DataContract]
    public class NotResolvedObject : PSExchangeObject
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get => Identity; set => Identity = value; }
    }
}
