// Written from its caller (126's SnapshotCollector: new GroupMembershipPagedAsyncLookup(connection,
// msGraphUrl, logger), handed on as IGroupMembersPagedAsyncLookup to the principal processor): the paged
// member lookup of this assembly. It joins MemberSearchLookup, which nothing else starts, to the paging
// of 065 (continuation marks, one active search per mark), as 148's twin does for SharePoint on premises.
using Ellavan.Common.SitLib.AsyncUtil.Paging;
using Ellavan.O365.Spa.AzureApi;

namespace Ellavan.O365.Spa.Sit.GroupMembership
{
	public sealed class GroupMembershipPagedAsyncLookup : PagedAsyncLookupBase<MemberSearchRequest, MemberSearchResult>, IGroupMembersPagedAsyncLookup
	{
		public GroupMembershipPagedAsyncLookup( ICloudConnection connection, string msGraphUrl, global::Common.Logging.ILog logger )
		{
			lookup = new MemberSearchLookup( connection, msGraphUrl, logger );
		}

		protected override int GetPageSize( MemberSearchRequest request ) => request.PageSize;

		protected override byte[] GetContinuationMark( MemberSearchRequest request ) => request.ContinuationMark;

		public void Dispose()
		{
		}
	}
}
