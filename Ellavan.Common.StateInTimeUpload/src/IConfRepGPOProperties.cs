namespace Ellavan.Common.StateInTimeUpload
{
    public interface IConfRepGPOProperties
    {
        /// <summary>
        /// Internal name of the setting
        /// </summary>
        string SettingInternalName { get; set; }

        /// <summary>
        /// Values of the setting
        /// </summary>
        string Value0 { get; set; }
        /// <summary>
        /// Value0 through Value9 are positional and match Header0 through Header9 of the owning
        /// folder.
        /// </summary>
        string Value1 { get; set; }
        string Value2 { get; set; }
        string Value3 { get; set; }
        string Value4 { get; set; }
        string Value5 { get; set; }
        string Value6 { get; set; }
        string Value7 { get; set; }
        string Value8 { get; set; }
        string Value9 { get; set; }
    }
}
