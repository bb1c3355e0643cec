/*
 * Converts search requests and results between the audit-service types and the SitLib GroupMembers
 * types. Page size and continuation mark are copied directly. Principals and member lists are
 * converted by an XML round trip: each is serialized as one type and read back as the other.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Xml.Serialization;
using Common.Logging;
using Ellavan.Common.SitLib.AsyncUtil.Paging;
using Ellavan.Common.SitLib.GroupMembers;
using Ellavan.Spa.Sit.GroupMembers;
using MemberSearchRequest = Ellavan.SharePoint.Audit.Services.Interfaces.MemberSearchRequest;
using MemberSearchResult = Ellavan.SharePoint.Audit.Services.Interfaces.MemberSearchResult;
using PrincipalInfo = Ellavan.SharePoint.Audit.Services.Interfaces.PrincipalInfo;

namespace Ellavan.Spa.Sit.GroupMembers
{
    public static class RequestAdaper
    {
        /// <summary>
        /// Holds one serializer per type, so every conversion after the first reuses it instead of
        /// constructing a new XmlSerializer.
        /// </summary>
        private static readonly ConcurrentDictionary<System.Type, XmlSerializer> Serializers =
            new ConcurrentDictionary<System.Type, XmlSerializer>();
        public static Ellavan.Common.SitLib.GroupMembers.MemberSearchRequest Adapt(MemberSearchRequest req)
        {
            return new Ellavan.Common.SitLib.GroupMembers.MemberSearchRequest(Adapt<PrincipalInfo,
                    Ellavan.Common.SitLib.GroupMembers.PrincipalInfo>(req.Principal), req.PageSize,
                req.ContinuationMark);
        }

        public static MemberSearchResult Adapt(Ellavan.Common.SitLib.GroupMembers.MemberSearchResult req)
        {
            return new MemberSearchResult(
                Adapt<Ellavan.Common.SitLib.GroupMembers.PrincipalInfo, PrincipalInfo>(req.RequestedPrincipal),
                Adapt<System.Collections.Generic.List<Ellavan.Common.SitLib.GroupMembers.PrincipalInfo>,
                    System.Collections.Generic.List<PrincipalInfo>>(
                    new System.Collections.Generic.List<Ellavan.Common.SitLib.GroupMembers.PrincipalInfo>(req.Members)),
                req.ContinuationMark);
        }

        /// <summary>
        /// Works only where the XML written for T can be read as K, for example a library
        /// PrincipalInfo read back as the audit PrincipalInfo.
        /// </summary>
        private static K Adapt<T, K>(T input)
        {
            using (var temp = new MemoryStream())
            {
                var xao = new XmlAttributeOverrides();
                // AdditionalAttributes on the library PrincipalInfo is ignored, so it is neither
                // written nor read and does not survive the conversion.
                xao.Add(typeof(Ellavan.Common.SitLib.GroupMembers.PrincipalInfo), "AdditionalAttributes",
                    new XmlAttributes {XmlIgnore = true});
                var serializer = Serializers.GetOrAdd(typeof(T), t => new XmlSerializer(t, xao));
                serializer.Serialize(temp, input);
                // Rewinds the stream so that deserialization reads the XML just written.
                temp.Position = 0;
                var deserializer = Serializers.GetOrAdd(typeof(K), t => new XmlSerializer(t, xao));
                return (K) deserializer.Deserialize(temp);
            }
        }
    }
}
