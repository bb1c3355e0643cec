namespace Ellavan.ADA.AuditDataModel
{
    using System;
    using System.Collections.Generic;
    /// <summary>
    /// A property of an Active Directory Object.
    /// </summary>
    public class ObjectProperty : IObjectProperty
    {
        private string _name;
        private List<string> _value;
        private bool _multiValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ObjectProperty"/> class.
        /// </summary>
        public ObjectProperty() => Values = new List<string>();


        /// <summary>
        /// Property name.
        /// </summary>
        public string Name
        {
            get => _name;
            set => _name = value;
        }


        /// <summary>
        /// Property value.
        /// </summary>
        public string Value
        {
            get
            {
                // Several values are joined with "; ", so ["a","b"] gives "a; b"; no values gives
                // an empty string. MultiValue plays no part in this.
                if ((Values.Count > 1))
                {
                    return string.Join("; ", Values.ToArray());
                }
                if ((Values.Count == 1))
                {
                    return Values[0];
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Property values.
        /// </summary>
        public List<string> Values
        {
            get => _value;
            set => _value = value;
        }


        /// <summary>
        /// Determines whether a property is a 'MultiValue' property.
        /// </summary>
        public bool MultiValue
        {
            get => _multiValue;
            set => _multiValue = value;
        }
    }
}
