/*
 * Searches, through the directory client, for the principals of one group as a single
 * thread-pooled page. The flag set in the constructor picks between the member listing and the
 * plain principal listing. The stored cancellation token goes to whichever call runs.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model;
using Ellavan.Common.SitLib.AsyncUtil.Paging;
using Ellavan.Spa.Common;

internal sealed class GroupMembershipSearch : PageThreadPooledSearch<SuperPrincipalObject>
{
    private GraphDirectoryClient client;
    private bool fields;
    private readonly string fieldName;
    private CancellationToken listId;

    public GroupMembershipSearch(GraphDirectoryClient gateway, string groupid, bool available, int batcher, CancellationToken siteId) : base(batcher)
    {
        client = gateway;
        SetUseGraphApi(available);
        fieldName = groupid;
        listId = siteId;
    }

    public bool UseGraphApi() => fields;

    protected void SetUseGraphApi(bool fields)
    {
        this.fields = fields;
    }

    public string GetGroupId() => fieldName;

    protected override ICollection<SuperPrincipalObject> SearchSync(AsyncResult result)
    {
        // Each search returns everything in one call, so no further page is reported.
        moreDataAvailable = false;
        if (UseGraphApi()) return new List<SuperPrincipalObject>(client.ListSuperPrincipalMembers(GetGroupId(), listId));

        return new List<SuperPrincipalObject>(client.ListSuperPrincipals(GetGroupId(), listId));
    }
}
