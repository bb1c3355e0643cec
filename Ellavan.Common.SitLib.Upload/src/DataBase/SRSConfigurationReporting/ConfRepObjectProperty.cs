/*
 * Holds a property's name, an optional original name and whether the property takes a single
 * value. Each of the three constructors sets a different subset of these.
 */
namespace Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting
{
    public class ConfRepObjectProperty : IConfRepObjectProperty
    {
        private string mOriginalPropertyName;
        private string mPropertyName;
        private bool mIsSingleValued;
        
        public ConfRepObjectProperty( string sObjectOriginalPropertyName, string sObjectPropertyName, bool isSingleValued)
        {
            ObjectPropertyName = sObjectPropertyName;
            ObjectOriginalPropertyName = sObjectOriginalPropertyName;
            IsSingleValued = isSingleValued;
        }
        /// <summary>
        /// For Local and AD objects
        /// </summary>
        public ConfRepObjectProperty(string sObjectPropertyName)
        {
            // ObjectOriginalPropertyName stays null here, not empty, while the property is marked
            // single-valued.
            ObjectPropertyName = sObjectPropertyName;
            IsSingleValued = true;
        }
        /// <summary>
        /// ctor. Allowed only for bulk object
        /// </summary>
        public ConfRepObjectProperty()
        {
            // IsSingleValued keeps its default of false here, unlike in the one-argument
            // constructor.
            ObjectPropertyName = string.Empty;
            ObjectOriginalPropertyName = string.Empty;
        }

        public string ObjectOriginalPropertyName { get => mOriginalPropertyName; set => mOriginalPropertyName=value; }
        public string ObjectPropertyName { get => mPropertyName; set => mPropertyName=value; }
        public bool IsSingleValued { get => mIsSingleValued; set => mIsSingleValued=value; }
    }
}
