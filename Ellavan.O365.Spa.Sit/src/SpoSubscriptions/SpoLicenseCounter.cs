/*
 * Adds up the license counts of active subscriptions that include a tenant-level SharePoint
 * Standard or Teams service plan, giving a total user count.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.AzureApi.Provisioning.Models;

namespace Ellavan.O365.Spa.Sit.SpoSubscriptions
{
    public static class SpoLicenseCounter
    {
        public static int ComputeTotalUsers(SubscriptionInfo si, bool isTeams)
        {
            if (si.MsoPart == null)
                throw new ArgumentNullException($"No or empty value returned for: {nameof(RequestType.ListSubscriptions)}");
            // The flag picks the service type code, which is matched against each plan without
            // regard to case.
            var key = isTeams ? "TEAMS1" : "SHAREPOINTSTANDARD";
            return ComputeTotalUsers(si.MsoPart, key);
        }

        static int ComputeTotalUsers(IEnumerable<Subscription> subscriptions, string targetCode)
        {
            var result = default(int);
            foreach (var s in subscriptions)
            {
                if (!IsAppliedStatus(s.Status))
                    continue;
                foreach (var ss in s.ServiceStatus)
                {
                    if (ss.ServicePlan.TargetClass == SkuTargetClass.Tenant && StringComparer.OrdinalIgnoreCase.Equals(ss.ServicePlan.ServiceType, targetCode))
                    {
                        result += s.TotalLicenses;
                        // Stopping at the first match counts a subscription's TotalLicenses once
                        // even if several of its plans match; for example, 25 licenses with two
                        // matching plans add 25, not 50.
                        break;
                    }
                }
            }
            return result;
        }

        static bool IsAppliedStatus(SubscriptionStatus status)
        {
            switch (status)
            {
                // Locked, Warning and None subscriptions are not counted; any other status is.
                case SubscriptionStatus.Locked: case SubscriptionStatus.Warning: return false;
                case SubscriptionStatus.None: return false;
                default: return true;
            }
        }
    }
}
