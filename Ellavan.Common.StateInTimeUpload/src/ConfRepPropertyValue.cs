/*
 * Carries one property value of one object: the session and item it belongs to, the object type,
 * the property descriptor, the object GUID, and the value together with its BeforeValue.
 */
using System.Data.SqlClient;

namespace Ellavan.Common.StateInTimeUpload
{
    public class ConfRepPropertyValue : IConfRepPropertyValue
    {
        public ConfRepPropertyValue(IConfRepSession adSession, IConfRepItem item, IConfRepObjectType adObjectType, IConfRepObjectProperty adObjectProperty, string sObjectGUID, string value, string beforeValue)
        {
            this.Session = adSession;
            this.Item = item;
            this.ObjectType = adObjectType;
            this.ObjectProperty = adObjectProperty;
            this.ObjectGUID = sObjectGUID;
            this.Value = value;
            this.BeforeValue = beforeValue;
        }
        /// <summary>
        /// Builds new ConfRepObjectType and ConfRepObjectProperty instances from the given strings,
        /// using the three-argument property constructor so the original name and single-valued
        /// flag are kept; the first constructor instead shares the descriptor objects passed in.
        /// </summary>
        public ConfRepPropertyValue(IConfRepSession adSession, IConfRepItem item, string sObjectType, string sOriginalPropertyName, string sObjectPropertyName, bool isSingleValued, string sObjectGUID, string value, string beforeValue)
        {
            this.Session = adSession;
            this.Item = item;
            this.ObjectType = new ConfRepObjectType(sObjectType);
            this.ObjectProperty = new ConfRepObjectProperty(sOriginalPropertyName, sObjectPropertyName, isSingleValued);
            this.ObjectGUID = sObjectGUID;
            this.Value = value;
            this.BeforeValue = beforeValue;
        }

        
        public IConfRepSession Session { get; set; }
        public IConfRepItem Item { get; set; }
        public IConfRepObjectType ObjectType { get; set; }
        public IConfRepObjectProperty ObjectProperty { get; set; }
        public string ObjectGUID { get; set; }
        public string Value { get; set; }
        public string BeforeValue { get; set; }
    }
}
