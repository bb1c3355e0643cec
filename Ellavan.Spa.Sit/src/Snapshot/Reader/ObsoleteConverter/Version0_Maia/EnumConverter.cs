/*
 * Converts each enum of the obsolete Version0_Maia snapshot model into its counterpart in the
 * current snapshot model with a plain numeric cast. There is one overload per enum type, so the
 * compiler picks the conversion from the argument's static type.
 */
namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_Maia
{
    static class EnumConverter
    {
        public static Ellavan.Spa.Sit.Snapshot.Entity.Enums.ObjectType Convert(Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums.ObjectType @as)
        {
            // The cast keeps the underlying number, so an obsolete member becomes whichever new
            // member has the same value. C# does not check the value, so a number with no named
            // member in the new enum is passed through as it is rather than rejected.
            return (Ellavan.Spa.Sit.Snapshot.Entity.Enums.ObjectType)@as;
        }

        public static Ellavan.Spa.Sit.Snapshot.Entity.Enums.Permission Convert(Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums.Permission @as)
        {
            return (Ellavan.Spa.Sit.Snapshot.Entity.Enums.Permission)@as;
        }

        public static Ellavan.Spa.Sit.Snapshot.Entity.Enums.PrincipalType Convert(Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums.PrincipalType @as)
        {
            return (Ellavan.Spa.Sit.Snapshot.Entity.Enums.PrincipalType)@as;
        }

        public static Ellavan.Spa.Sit.Snapshot.Entity.Enums.Zone Convert(Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums.Zone @as)
        {
            return (Ellavan.Spa.Sit.Snapshot.Entity.Enums.Zone)@as;
        }

        public static Ellavan.Spa.Sit.Snapshot.Entity.Enums.AlternateUrlType Convert(Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums.AlternateUrlType @as)
        {
            return (Ellavan.Spa.Sit.Snapshot.Entity.Enums.AlternateUrlType)@as;
        }

        public static Ellavan.Spa.Sit.Snapshot.Entity.Enums.LockStatus Convert(Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums.LockStatus @as)
        {
            return (Ellavan.Spa.Sit.Snapshot.Entity.Enums.LockStatus)@as;
        }

        public static Ellavan.Spa.Sit.Snapshot.Entity.Enums.AnonymousPolicy Convert(Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums.AnonymousPolicy @as)
        {
            return (Ellavan.Spa.Sit.Snapshot.Entity.Enums.AnonymousPolicy)@as;
        }
    }
}
