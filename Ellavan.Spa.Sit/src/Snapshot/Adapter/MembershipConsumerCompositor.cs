// Written from its caller (CollectConsumerAdapter.GetMembershipConsumerCompositor) and its twin
// PrincipalConsumerCompositor: converts each resolved membership to its snapshot row.
using System.Collections.Generic;
using Ellavan.Spa.Sit.Collect.Consumer;
using Ellavan.Spa.Sit.Collect.PrincipalProcessor;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.Spa.Sit.Snapshot.Adapter
{
    internal class MembershipConsumerCompositor : IMembershipConsumer
    {
        private readonly IDisposableConsumer<PrincipalMembership> membershipConsumer;
        private readonly IConverter<MRelation, PrincipalMembership> membershipConverter;

        public MembershipConsumerCompositor(IDisposableConsumer<PrincipalMembership> membershipConsumer,
            IConverter<MRelation, PrincipalMembership> membershipConverter)
        {
            this.membershipConsumer = Throw.IfNullElseReturn(membershipConsumer, nameof(membershipConsumer));
            this.membershipConverter = Throw.IfNullElseReturn(membershipConverter, nameof(membershipConverter));
        }

        public void Put(MRelation item)
        {
            membershipConsumer.Put(membershipConverter.Convert(item));
        }

        public void Put(IEnumerable<MRelation> items)
        {
            foreach (MRelation item in items)
            {
                Put(item);
            }
        }
    }

    /// <summary>
    /// Written from its caller (WebApplicationConsumerAdapter.CreateSharePointUserConsumer): converts
    /// each SharePoint user to its snapshot row; disposing it disposes the writer's consumer.
    /// </summary>
    internal class SharePointUserConsumerAdapter : ISharePointUserConsumer
    {
        private readonly IDisposableConsumer<Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection.SPUser> userConsumer;
        private readonly IConverter<SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals.SharePointUser, Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection.SPUser> converter;

        public SharePointUserConsumerAdapter(IDisposableConsumer<Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection.SPUser> userConsumer,
            IConverter<SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals.SharePointUser, Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection.SPUser> converter)
        {
            this.userConsumer = Throw.IfNullElseReturn(userConsumer, nameof(userConsumer));
            this.converter = Throw.IfNullElseReturn(converter, nameof(converter));
        }

        public void Put(SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals.SharePointUser instance)
        {
            userConsumer.Put(converter.Convert(instance));
        }

        public void Put(IEnumerable<SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals.SharePointUser> instances)
        {
            foreach (var instance in instances)
            {
                Put(instance);
            }
        }

        public void Dispose()
        {
            userConsumer.Dispose();
        }
    }
}
