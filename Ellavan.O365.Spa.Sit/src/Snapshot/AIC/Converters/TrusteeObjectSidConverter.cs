/*
 * Produces an identifier string for a trustee from a principal. The four user-like types pass
 * their AadId through. The anonymous type gets a fixed constant. Every other listed type gets a
 * GUID string held in an injected context storage keyed by UniquePrincipalInfo, so the same info
 * yields the same value for as long as the storage keeps it.
 */
using System;

using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Storage;

namespace Ellavan.O365.Spa.Sit.Snapshot.AIC.Converters
{
	internal class TrusteeObjectSidConverter
	{
		private readonly IContextStorage<UniquePrincipalInfo, string> uniqueContextStorage;
		/// <summary>
		/// Returned unchanged for FakeAnonymousPrincipal; the storage is never consulted for that
		/// type.
		/// </summary>
		private readonly string fakeSidForAnonymous = "S-2-5-7";

		public TrusteeObjectSidConverter(IContextStorage<UniquePrincipalInfo, string> uniqueTrusteeSidCache)
		{
			uniqueContextStorage = Throw.IfNullElseReturn(uniqueTrusteeSidCache, nameof(uniqueTrusteeSidCache));
		}

		public string Convert(Principal principal, UniquePrincipalInfo uniquePrincipalInfo)
		{
			switch (principal.Type)
			{
				case PrincipalType.AadUser:
				case PrincipalType.CloudUser:
				case PrincipalType.ExtAadUser:
				case PrincipalType.AadPrincipal:
					// A null or empty AadId still falls through to the stored-or-generated path.
					return ConvertAicIdToSid(principal.AadId, uniquePrincipalInfo);
				case PrincipalType.FakeAnonymousPrincipal:
					return fakeSidForAnonymous;
				case PrincipalType.FakeLongPrincipal:
				case PrincipalType.FakeEmailPrincipal:
				case PrincipalType.UnresolvedPrincipalString:
				case PrincipalType.Unknown:
				case PrincipalType.WellKnownPrincipal:
				case PrincipalType.AadGroup:
				case PrincipalType.AadRole:
				case PrincipalType.SpUser:
				case PrincipalType.SpGroup:
				case PrincipalType.CloudGroup:
				case PrincipalType.ExtSpUser:
				case PrincipalType.AadServicePrincipal:
                case PrincipalType.AadGroupOwners:
					// These types never pass their AadId, even when one is set, so their
					// identifier always comes from the storage path.
					return ConvertAicIdToSid(string.Empty, uniquePrincipalInfo);
				default:
					// Any PrincipalType value not named in a case throws instead of getting an
					// identifier.
					throw new ArgumentOutOfRangeException();
			}
		}

		private string ConvertAicIdToSid(string aadId, UniquePrincipalInfo uniquePrincipalInfo)
        {
	        if (!string.IsNullOrEmpty(aadId))
	        {
		        return aadId;
	        }

	        var storedSidForNonaAadId = uniqueContextStorage.Load(uniquePrincipalInfo);
	        if (!string.IsNullOrEmpty(storedSidForNonaAadId))
	        {
		        return storedSidForNonaAadId;
	        }
		        
	        // A fresh random GUID string is saved before it is returned, so the next Load for this
	        // info finds it rather than generating another.
	        var generatedSidForNonaAadId = Guid.NewGuid().ToString();
	        uniqueContextStorage.Save(generatedSidForNonaAadId, uniquePrincipalInfo);
	        return generatedSidForNonaAadId;
        }
	}
}
