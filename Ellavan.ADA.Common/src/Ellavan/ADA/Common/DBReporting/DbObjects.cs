/*
 * Declares the contracts for writing a collected snapshot into the reporting database and for
 * turning an ADObject into an IConfRepObject, plus the mode and schema enums that reporting code
 * reads.
 */
using System;
using System.Data.SQLite;
using System.Data.Common;



using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Licensing;
using Ellavan.ADA.Common.flightRecorderService;
using Ellavan.Common.DatabaseInterop;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.Common.Interfaces;


namespace Ellavan.ADA.Common.DBReporting
{
    public interface ISnapshotProcessor
    {
        /// <summary>
        /// The cancellation token is optional and defaults to null, so implementations must accept
        /// a call made without one.
        /// </summary>
        void SnapshotToDatabase(string path, DateTime session, bool currentSession, Ellavan.Common.Services.Threading.ICancellationToken cancellationToken = null);
    }
    
    public enum PwdExpiringMode
    {
        ByUserOnly,
        ByPwdMaxAge
    }

    public enum LockedOutMode
    {
        ByUserOnly,
        ByLockoutDuration
    }
    
    public interface ISnapshotToDbProcessor
    {
        Ellavan.Common.StateInTimeUpload.IConfRepObject GetADObject(ADObject adO);
    }

    /// <summary>
    /// Values are explicit and not consecutive (0, 1, 4, 8, 256), so a new member needs its own
    /// fixed value; renumbering would change what stored or compared numbers mean.
    /// </summary>
    public enum SchemaObjectType
    {
        Class = 0,
        PropertySet = 1,
        Property = 4,
        ValidatedWrite = 8,   // value 8 - ValidatedWrite, a "right" check of property (for example, "Allow\Validated write to DNS host name"   
        ExtendedRight = 256,

    }
}
