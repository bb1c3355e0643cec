/*
 * Maps enum values from the obsolete Version1_Alcyone snapshot model onto the current snapshot
 * enums, with one Convert overload per enum type that the compiler picks from the argument's type.
 * Each overload is an explicit cast, so values are matched by their underlying number rather than
 * by member name, and the result depends on both enums numbering their members alike.
 */
using ObsoleteAnonymousAllowedState = Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums.AnonymousAllowedState;
using ObsoleteLockStatus = Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums.LockStatus;
using ObsoleteObjectType = Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums.ObjectType;
using ObsoletePermission = Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums.Permission;
using ObsoletePrincipalType = Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums.PrincipalType;
using ObsoleteZone = Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums.Zone;

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version1_Alcyone
{
    static class EnumConverter
    {
        public static Snapshot.Entity.Enums.ObjectType Convert(ObsoleteObjectType value)
        {
            // An explicit enum cast never throws: an obsolete value with no matching member in the
            // new enum is carried over unchanged as that bare number.
            return (Snapshot.Entity.Enums.ObjectType) value;
        }

        public static Snapshot.Entity.Enums.Permission Convert(ObsoletePermission value)
        {
            return (Snapshot.Entity.Enums.Permission) value;
        }

        public static Snapshot.Entity.Enums.PrincipalType Convert(ObsoletePrincipalType value)
        {
            return (Snapshot.Entity.Enums.PrincipalType) value;
        }

        public static Snapshot.Entity.Enums.Zone Convert(ObsoleteZone value)
        {
            return (Snapshot.Entity.Enums.Zone) value;
        }

        public static Snapshot.Entity.Enums.AlternateUrlType Convert(Snapshot.Obsolete.Version1_Alcyone.Entity.Enums.AlternateUrlType value)
        {
            return (Snapshot.Entity.Enums.AlternateUrlType) value;
        }

        public static Snapshot.Entity.Enums.LockStatus Convert(ObsoleteLockStatus value)
        {
            return (Snapshot.Entity.Enums.LockStatus) value;
        }

        public static Snapshot.Entity.Enums.AnonymousPolicy Convert(Snapshot.Obsolete.Version1_Alcyone.Entity.Enums.AnonymousPolicy value)
        {
            return (Snapshot.Entity.Enums.AnonymousPolicy) value;
        }

        /// <summary>
        /// This overload is marked internal rather than public, but the class has no access
        /// modifier and is therefore internal itself, so callers reach it exactly like the other
        /// overloads.
        /// </summary>
        internal static Snapshot.Entity.Enums.AnonymousAllowedState Convert(ObsoleteAnonymousAllowedState value)
        {
            return (Snapshot.Entity.Enums.AnonymousAllowedState) value;
        }
    }
}
