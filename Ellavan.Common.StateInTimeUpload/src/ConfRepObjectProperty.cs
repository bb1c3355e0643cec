/*
 * Describes one property by its name, an optional original name and whether it holds a single
 * value, with no checks on any of them.
 */
using System;
using System.Data.SqlClient;

namespace Ellavan.Common.StateInTimeUpload
{
    public class ConfRepObjectProperty : IConfRepObjectProperty
    {
        public ConfRepObjectProperty(string sObjectOriginalPropertyName, string sObjectPropertyName, bool isSingleValued)
        {
            this.ObjectPropertyName = sObjectPropertyName;
            this.ObjectOriginalPropertyName = sObjectOriginalPropertyName;
            this.IsSingleValued = isSingleValued;
        }
        /// <summary>
        /// Leaves ObjectOriginalPropertyName null and treats the property as single-valued.
        /// </summary>
        public ConfRepObjectProperty(string sObjectPropertyName)
        {
            this.ObjectPropertyName = sObjectPropertyName;
            this.IsSingleValued = true;
        }
        /// <summary>
        /// Here IsSingleValued keeps its default of false.
        /// </summary>
        public ConfRepObjectProperty()
        {
            this.ObjectPropertyName = String.Empty;
            this.ObjectOriginalPropertyName = String.Empty;
        }

        public string ObjectOriginalPropertyName { get; set; }

        public string ObjectPropertyName { get; set; }

        public bool IsSingleValued { get; set; }
    }
}
