using System;
using System.Security.Principal;


namespace Ellavan.ADA.Common.AuditDataModel
{
    /// <summary>
    /// This is a class to represent a DC=<!DomainName> object in Active Directory.
    /// It has some specific properties.
    /// Password and lockup properties are stored as "Large Integers"
    /// in Active Directory. Large Integer type in a scripting language
    /// is usually implemented as an 8 bytes (2 DWORD) data type. That means
    /// that they should be processed as a unique structures with high and low parts.
    /// That's why we don't process them in this class but store as raw properties:
    /// MaxPwdAgeRaw, LockoutDurationRaw.
    /// </summary>
    public class DomainDnsObject
    {
        /// <summary>
        /// 42 days * 24 * 3600 s * 10^7 = 36288000000000 ticks of 100 ns; negative because the
        /// interval is stored as a negative tick count.
        /// </summary>
        public const Int64 MaxPwdAgeRawDefault = -36288000000000 ;//days * hours * minutes * seconds * 10^7 (100 ns)
        /// <summary>
        /// 1800 s (30 minutes) * 10^7 = 18000000000 ticks, stored negative like
        /// MaxPwdAgeRawDefault.
        /// </summary>
        public const Int64 LockoutDurationRawDefault = -18000000000 ;//minute * 10^7
        public const bool IsForestRootDomainDefault  = true ;

        /// <summary>
        /// The literal is Int64.MinValue; unchecked is needed because 0x8000000000000000 is a ulong
        /// beyond the Int64 range.
        /// </summary>
        public const Int64 MaxPwdAgeNotSetRaw = unchecked((Int64)0x8000000000000000);
        public const Int64 LockoutDurationNotSetRaw = unchecked((Int64)0x8000000000000000);

        Int64 maxPwdAgeRaw;
        Int64 lockoutDurationRaw;
        /// <summary>
        /// A plain instance is not a forest root, while CreateDefault sets true.
        /// </summary>
        bool isForestRootDomain = false;
        SecurityIdentifier sid = null;

        public Int64 MaxPwdAgeRaw
        {
            get { return maxPwdAgeRaw; }
            set { maxPwdAgeRaw = value; }
        }

        public Int64 LockoutDurationRaw
        {
            get { return lockoutDurationRaw; }
            set { lockoutDurationRaw = value; }
        }

        public bool IsForestRootDomain
        {
            get { return isForestRootDomain; }
            set { isForestRootDomain = value; }
        }

        public SecurityIdentifier Sid
        {
            get { return sid; }
            set { sid = value; }
        }


        /// <summary>
        /// Fills in the defaults; Sid stays null.
        /// </summary>
        public static DomainDnsObject CreateDefault()
        {
            return new DomainDnsObject() 
            { 
                MaxPwdAgeRaw = MaxPwdAgeRawDefault,
                LockoutDurationRaw = LockoutDurationRawDefault,
                IsForestRootDomain = IsForestRootDomainDefault
            };
        }

        public override string ToString()
        {
            // A null Sid prints as "Sid: ;" instead of throwing, since Value is only read when Sid
            // is set.
            string[] formatStrings = new string[]
            {
                string.Format("MaxPwdAgeRaw: {0}; ", MaxPwdAgeRaw),
                string.Format("LockoutDurationRaw: {0}; ", LockoutDurationRaw),
                string.Format("IsForestRootDomain: {0}; ", IsForestRootDomain),
                "Sid: ",
                Sid == null ? string.Empty : Sid.Value,
                ";"
            };
            return string.Concat( formatStrings );
        }
    }
}
