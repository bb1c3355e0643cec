/*
 * Describes one property of a reported object: its name, an original name, and whether it holds a
 * single value. The three constructors leave different defaults, described below.
 */
namespace Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting
{
    public class ConfRepObjectProperty : IConfRepObjectProperty
    {
        private string objectOriginalPropertyName;

        private string objectPropertyName;

        private bool isSingleValued;

        public ConfRepObjectProperty(string sObjectOriginalPropertyName, string sObjectPropertyName, bool isSingleValued)
        {
            this.ObjectPropertyName = sObjectPropertyName;
            this.ObjectOriginalPropertyName = sObjectOriginalPropertyName;
            this.IsSingleValued = isSingleValued;
        }

        /// <summary>
        /// Marks the property as single-valued but leaves ObjectOriginalPropertyName null.
        /// </summary>
        public ConfRepObjectProperty(string sObjectPropertyName)
        {
            this.ObjectPropertyName = sObjectPropertyName;
            this.IsSingleValued = true;
        }

        /// <summary>
        /// Both names become empty strings, while IsSingleValued keeps its default of false.
        /// </summary>
        public ConfRepObjectProperty()
        {
            this.ObjectPropertyName = string.Empty;
            this.ObjectOriginalPropertyName = string.Empty;
        }

        public string ObjectOriginalPropertyName
        {
            get
            {
                return this.objectOriginalPropertyName;
            }

            set
            {
                this.objectOriginalPropertyName = value;
            }
        }

        public string ObjectPropertyName
        {
            get
            {
                return this.objectPropertyName;
            }

            set
            {
                this.objectPropertyName = value;
            }
        }

        public bool IsSingleValued
        {
            get
            {
                return this.isSingleValued;
            }

            set
            {
                this.isSingleValued = value;
            }
        }
    }
}
