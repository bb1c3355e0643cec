/*
 * Wraps a reply node and pulls out its paging state (more-data flag and hex cookie) and its
 * session id.
 */
using Ellavan.AuditCore;
using Ellavan.Common.Services.Text;

namespace Ellavan.O365.AzureStateInTimeDataProvider.Client
{
	public class AzureStateInTimeResponse
	{
		private readonly IACNode response;

		private readonly bool moreData;

		private readonly byte[] cookie;

		private readonly System.Guid sessionId;

		public IACNode Response
		{
			get
			{
				return response;
			}
		}

		public bool MoreData
		{
			get
			{
				return moreData;
			}
		}

		public byte[] Cookie
		{
			get
			{
				return cookie;
			}
		}

		public System.Guid SessionId
		{
			get
			{
				return sessionId;
			}
		}

		public AzureStateInTimeResponse(IACNode response)
		{
			this.response = response;
			// If a child or attribute is missing, the defaults remain: false, a null cookie and
			// Guid.Empty.
			if (response.ChildrenDict.TryGetValue(AttributeNames.Lookup2(470877341), out var stateNode))
			{
				IACNodeAttribute moreDataAttribute = stateNode.CheckAttribute(AttributeNames.Lookup2(470877326));
				if (moreDataAttribute != null)
				{
					moreData = moreDataAttribute.GetBool();
				}
				IACNodeAttribute cookieAttribute = stateNode.CheckAttribute(AttributeNames.Lookup2(470877200));
				if (cookieAttribute != null)
				{
					cookie = cookieAttribute.GetString().HexStringToByteArray();
				}
			}
			if (response.ChildrenDict.TryGetValue(AttributeNames.Lookup2(470877381), out var sessionNode))
			{
				sessionId = sessionNode.GetAttributeGuid(AttributeNames.Lookup2(470877387));
			}
		}
	}
}
