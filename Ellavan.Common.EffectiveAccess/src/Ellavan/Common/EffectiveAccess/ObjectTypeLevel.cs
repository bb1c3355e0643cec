namespace Ellavan.Common.EffectiveAccess
{
    /// <summary>
    /// Levels nest: property sets follow their object, properties follow their set.
    /// </summary>
    public enum ObjectTypeLevel
    {
        AccessObjectGuid = 0,
        AccessPropertySetGuid = 1,
        AccessPropertyGuid = 2,
        AccessMaxLevel = 4,
        /// <summary>
        /// The names 011's effective-access request and permission readers give the levels: an
        /// object (its class), a property set (or control access right) and a property.
        /// </summary>
        Object = AccessObjectGuid,
        Class = AccessObjectGuid,
        PropertySet = AccessPropertySetGuid,
        Property_Set = AccessPropertySetGuid,
        RightsOrPropertySet = AccessPropertySetGuid,
        Property = AccessPropertyGuid,

        // 111's names for the object level (the request's first entry, the one it evaluates): aliases.
        Root = AccessObjectGuid,
        Primary = AccessObjectGuid,
        Default = AccessObjectGuid
    }
}
