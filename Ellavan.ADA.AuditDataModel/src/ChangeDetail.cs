namespace Ellavan.ADA.AuditDataModel
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// One changed property of a directory object: its display and internal names and the values
    /// before and after the change (written from ChangeBuilder and ChangeConverter in 011).
    /// </summary>
    [Serializable]
    public class ChangeDetail
    {
        private readonly List<string> _beforeValues = new List<string>();
        private readonly List<string> _afterValues = new List<string>();

        public string PropertyName { get; set; }

        public string PropertyNameInternal { get; set; }

        public bool IsMultiValue { get; set; }

        public List<string> BeforeValues => _beforeValues;

        public List<string> AfterValues => _afterValues;
    }

    /// <summary>
    /// A property of the changed object that is reported with the change, by key.
    /// </summary>
    [Serializable]
    public class ChangeObjectProperty
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
