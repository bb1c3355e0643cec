/*
 * Holds a license assignment, a SKU id plus the ids of disabled plans, and compares two
 * assignments by value. Two assignments are equal when SkuId matches and they hold the same plan
 * ids in any order.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphAssignedLicense
    {
        [DataMember(Name = "disabledPlans")]
        public Guid[] DisabledPlans { get; set; }

        [DataMember(Name = "skuId")]
        public Guid? SkuId { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as MsGraphAssignedLicense);
        }
        private static bool CompareGuidArrays(Guid[] a, Guid[] b)
        {
            // Two null arrays count as equal; null against non-null does not.
            if (a == null || b == null)
            {
                return a == b;
            }

            if (a.Length != b.Length)
            {
                return false;
            }

            // Sorting happens in place, so a comparison reorders both objects' DisabledPlans. For
            // example, {B, A} against {A, B} leaves both as {A, B}, and they compare equal.
            Array.Sort(a);
            Array.Sort(b);

            for (int i = 0; i < a.Length; i++)
            {
                if (!a[i].Equals(b[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public bool Equals(MsGraphAssignedLicense other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return SkuId.Equals(other.SkuId) &&
                   CompareGuidArrays(DisabledPlans, other.DisabledPlans);
        }
    }
}
