// Written from its callers (148 RequestAdaper, GroupMembersPagedAsyncLookup(SpSide), 147
// PrincipalProcessor, 171 SitInstanceManager): the group-membership search that the SharePoint side
// answers page by page. 148 carries a PrincipalInfo to and from Ellavan.Common.SitLib.GroupMembers
// (066) through XML, so the same property names make the same XML; a property the other side has
// and this one lacks is skipped on the way.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public class PrincipalInfo
    {
        [DataMember]
        public string DistinguishedName { get; set; }

        [DataMember]
        public byte[] BinarySid { get; set; }

        [DataMember]
        public string LogonName { get; set; }

        [DataMember]
        public bool? IsGroup { get; set; }

        [DataMember]
        public bool? IsGroupSecurityEnabled { get; set; }
    }

    /// <summary>
    /// One page of the members of a principal: the continuation mark of the previous page (none for
    /// the first) and the page size.
    /// </summary>
    [DataContract]
    public class MemberSearchRequest
    {
        public MemberSearchRequest(PrincipalInfo principal, int pageSize, byte[] continuationMark)
        {
            Principal = principal;
            PageSize = pageSize;
            ContinuationMark = continuationMark;
        }

        [DataMember]
        public PrincipalInfo Principal { get; private set; }

        [DataMember]
        public int PageSize { get; private set; }

        [DataMember]
        public byte[] ContinuationMark { get; set; }
    }

    /// <summary>
    /// The members found for the requested principal and the mark to ask for the next page with
    /// (none when this was the last page).
    /// </summary>
    [DataContract]
    public class MemberSearchResult
    {
        public MemberSearchResult(PrincipalInfo requestedPrincipal, List<PrincipalInfo> members, byte[] continuationMark)
        {
            RequestedPrincipal = requestedPrincipal;
            Members = members;
            ContinuationMark = continuationMark;
        }

        [DataMember]
        public PrincipalInfo RequestedPrincipal { get; private set; }

        [DataMember]
        public List<PrincipalInfo> Members { get; private set; }

        [DataMember]
        public byte[] ContinuationMark { get; private set; }
    }

    /// <summary>
    /// The paged member search of the SharePoint-side service (Begin/End pattern, Abort to stop a
    /// pending search).
    /// </summary>
    public interface IGroupMembersPagedAsyncLookupService
    {
        IAsyncResult BeginSearch(MemberSearchRequest searchRequest, AsyncCallback callback, object state);

        MemberSearchResult EndSearch(IAsyncResult asyncResult);

        void Abort(IAsyncResult asyncResult);
    }
}
