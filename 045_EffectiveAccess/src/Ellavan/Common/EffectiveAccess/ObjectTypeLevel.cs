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
        AccessMaxLevel = 4
    }
}
