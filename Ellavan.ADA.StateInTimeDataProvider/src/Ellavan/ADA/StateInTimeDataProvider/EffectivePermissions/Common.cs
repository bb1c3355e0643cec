namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    /// <summary>
    /// Object types of common.schema for effective permissions data collection
    /// </summary>
    public enum EffectivePermissionsSchema
    {
        /// <summary>
        /// Collected objects
        /// </summary> 
        Objects,
        /// <summary>
        /// Permission access masks
        /// </summary> 
        PermissionAccessMask,
        /// <summary>
        /// Schema
        /// </summary> 
        Schema,
        /// <summary>
        /// Properties values for object
        /// </summary> 
        PropertyValues,
        /// <summary>
        /// Subjects on objects map
        /// </summary> 
        SubjectsOnObjectsMap
    }

    /// <summary>
    /// Sit version of data type
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// 32-bit integer value. 
        /// </summary>
        Int32 = 0,

        /// <summary>
        /// Extensible character array value. 
        /// </summary> 
        String = 1,

        /// <summary>
        /// GUID value. 
        /// </summary> 
        Guid = 2,

        /// <summary>
        /// Multivalued ExCharArray value with '\0' as delimiter.
        /// </summary>
        MVString = 3,
    }
}
