/*
 * Lets callers narrow a subscription collection by naming a Subscription property, a comparable
 * value and a filter clause, with an optional operand. All three methods forward to the single
 * ReflectiveFilter created in the constructor. Conditions added on one instance are applied by
 * that same instance's Filter call.
 */
using System;

using sessioninterfaces.Filter;
using sessioninterfaces.Collection;

namespace EllaVan.SQLReportViewer.Subscription
{
	public class SubscriptionFilter
	{
		private ReflectiveFilter<Subscription, Collection<Subscription>> subscriptionFilterService;

		public SubscriptionFilter()
		{
			subscriptionFilterService = new ReflectiveFilter<Subscription, Collection<Subscription>>();
		}

		public void AddFilter(string property, IComparable obj, FilterClause fc, FilterOperand fo)
		{
			this.subscriptionFilterService.AddFilter(property, obj, fc, fo);
		}

		public void AddFilter(string property, IComparable obj, FilterClause fc)
		{
			this.subscriptionFilterService.AddFilter(property, obj, fc);
		}

		public  Collection<Subscription> Filter(Collection<Subscription> collection)
		{
			return this.subscriptionFilterService.Filter(collection);
		}
	}
}
