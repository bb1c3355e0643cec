/*
 * Maps a principal to a TrusteeType using AicPrincipalExpert, testing global user, then SharePoint
 * user, then security principle; a principal matching none of these is Unsupported.
 */
using Ellavan.O365.Spa.Sit.Snapshot.AIC.Expert;
using Ellavan.O365.Spa.Sit.Snapshot.AIC.Model;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Common.Converter;

namespace Ellavan.O365.Spa.Sit.Snapshot.AIC.Converters
{
	internal class TrusteeTypeConverter: IConverter<Principal, TrusteeType>
	{
		public TrusteeType Convert(Principal source)
		{
			var prExpert = new AicPrincipalExpert();
			
			if (prExpert.IsAicGlobalUser(source.Type))
			{
				return TrusteeType.GlobalUser;
			}

			if (prExpert.IsAicSharePointUser(source.Type))
			{
				return TrusteeType.SharePointUser;
			}
			
			// Unlike the two checks above, this one takes the whole principal, because it also
			// reads WellKnownType.
			if (prExpert.IsAicSecurityPrinciple(source))
			{
				return TrusteeType.SecurityPrinciple;
			}

			return TrusteeType.Unsupported;
		}
	}
}
