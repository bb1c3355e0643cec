/*
 * Defines value equality for AuditRecord, so hashed collections such as HashSet or Dictionary can
 * treat separate instances with matching fields as one record. Equals requires the same runtime
 * type and Id, then compares a fixed list of fields. GetHashCode folds the same fields together
 * with a multiply-by-397-and-XOR step, so records that Equals treats as equal hash alike.
 */
using System.Collections.Generic;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;


namespace Ellavan.O365.Spa.Core.AuditArchive
{
    public class AuditRecordEqualityComparer : IEqualityComparer<AuditRecord>
    {
        public bool Equals(AuditRecord x, AuditRecord y)
        {
            // Identical references, including two nulls, are equal. After this, a null on only one
            // side is unequal.
            if (ReferenceEquals(x, y))
                return true;

            if (ReferenceEquals(x, null))
                return false;

            if (ReferenceEquals(y, null))
                return false;

            // The runtime types must match exactly, so a base record and a derived record with
            // identical fields compare unequal.
            if (x.GetType()!=y.GetType())
                return false;
                    
            // Id is compared first so that records with different Ids fail before the long field
            // comparison.
            if (x.Id.Equals(y.Id))
            {
                // Taxonomies goes through static object.Equals, which tolerates null on either
                // side and otherwise defers to the type's own Equals.
                if (
                    x.RecordType == y.RecordType &&  
                    x.CreationTime == y.CreationTime &&  
                    x.Operation == y.Operation &&
                    x.OrganizationId.Equals(y.OrganizationId) &&
                                          
                    x.UserType == y.UserType && 
                    x.UserKey == y.UserKey && 
                    x.Workload == y.Workload && 
                    x.ListItemUniqueId == y.ListItemUniqueId  && 
                    x.ResultStatus == y.ResultStatus && 
                    x.ObjectId == y.ObjectId && 
                    x.UserId == y.UserId && 
                    x.ClientIP == y.ClientIP &&
                    Equals(x.Taxonomies, y.Taxonomies))
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// obj must not be null: unlike Equals, it is dereferenced without a check.
        /// </summary>
        public int GetHashCode(AuditRecord obj)
        {
            // unchecked lets the repeated multiplication wrap around the int range instead of
            // throwing when overflow checking is on.
            unchecked
            {
                int retVal = obj.Id.GetHashCode();
                // Each step multiplies the running hash by 397 and XORs in the next field, with
                // null fields adding 0. For example, an Id hash of 1 and a RecordType hash of 5
                // give 397 ^ 5 = 392.
                retVal = (retVal * 397) ^ (obj.RecordType != null ? obj.RecordType.GetHashCode() : 0);
                retVal = (retVal * 397) ^ (obj.CreationTime != null ? obj.CreationTime.GetHashCode() : 0);
                retVal = (retVal * 397) ^ (obj.Operation != null ? obj.Operation.GetHashCode() : 0);
                retVal = (retVal * 397) ^ obj.OrganizationId.GetHashCode();
                retVal = (retVal * 397) ^ (obj.UserType != null ? obj.UserType.GetHashCode() : 0);
                retVal = (retVal * 397) ^ (obj.UserKey != null ? obj.UserKey.GetHashCode() : 0);
                retVal = (retVal * 397) ^ (obj.Workload != null ? obj.Workload.GetHashCode() : 0);
                retVal = (retVal * 397) ^ (obj.ListItemUniqueId != null ? obj.ListItemUniqueId.GetHashCode() : 0);
                retVal = (retVal * 397) ^ (obj.ResultStatus != null ? obj.ResultStatus.GetHashCode() : 0);
                retVal = (retVal * 397) ^ (obj.ObjectId != null ? obj.ObjectId.GetHashCode() : 0);
                retVal = (retVal * 397) ^ (obj.UserId != null ? obj.UserId.GetHashCode() : 0);
                retVal = (retVal * 397) ^ (obj.ClientIP != null ? obj.ClientIP.GetHashCode() : 0);
                retVal = (retVal * 397) ^ (obj.Taxonomies != null ? obj.Taxonomies.GetHashCode() : 0);
                return retVal;
            }
        }
    }
}
