/*
 * Disposable root of a consumer chain that hands out principal and membership consumers, plus one
 * site collection consumer per tenant.
 */
using System;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;

namespace Ellavan.O365.Spa.Sit.Collect.Consumer {
	internal interface ICollectConsumer : IDisposable {
		IPrincipalConsumer GetPrincipalConsumer();
		IMembershipConsumer GetMembershipConsumer();
		ISiteCollectionConsumer GetSiteCollectionConsumer( Tenant tenant );
	}
}
