/*
 * A disposable group-member lookup using the Begin/End async pattern. BeginSearch takes a
 * MemberSearchRequest and hands back an IAsyncResult. Passing that handle to EndSearch yields the
 * MemberSearchResult, or passing it to Abort cancels the search.
 */
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.Common.SitLib.Utils;
using System;
using Ellavan.Common.SitLib.Utils.Xml;
using Ellavan.O365.Spa.Sit.GroupMembership;
using Ellavan.O365.Spa.GroupMembers.MessageModel;
using Ellavan.O365.Spa.GroupMembers.GroupMembership.Graph.Model;
using Ellavan.Utils;

namespace Ellavan.O365.Spa.Sit.GroupMembership
{
	public interface IGroupMembersPagedAsyncLookup : IDisposable
	{
		IAsyncResult BeginSearch(MemberSearchRequest searchRequest, AsyncCallback callback, object state);
		MemberSearchResult EndSearch(IAsyncResult asyncResult);
		void Abort(IAsyncResult asyncResult);
	}
}
