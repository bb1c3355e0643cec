// Stands in for the report parameter classes of Microsoft.Reporting.WinForms (SQL Server Reporting
// Services viewer; not served): ReportParameter (a value to send), ReportParameterInfo (a parameter the
// report declares), ValidValue. Called members only.
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Microsoft.Reporting.WinForms
{
    public enum ParameterDataType { Boolean, DateTime, Integer, Float, String }

    public class ReportParameter
    {
        public ReportParameter()
        {
            Values = new StringCollection();
        }

        public ReportParameter(string name) : this()
        {
            Name = name;
        }

        public ReportParameter(string name, string value) : this(name)
        {
            Values.Add(value);
        }

        public ReportParameter(string name, string[] values) : this(name)
        {
            Values.AddRange(values);
        }

        public ReportParameter(string name, string value, bool visible) : this(name, value)
        {
            Visible = visible;
        }

        public ReportParameter(string name, string[] values, bool visible) : this(name, values)
        {
            Visible = visible;
        }

        public string Name { get; set; }

        public StringCollection Values { get; private set; }

        public bool Visible { get; set; } = true;
    }

    public class ValidValue
    {
        public string Label { get; set; }

        public string Value { get; set; }
    }

    public class ReportParameterInfo
    {
        public string Name { get; set; }

        public ParameterDataType DataType { get; set; }

        public bool MultiValue { get; set; }

        public bool Nullable { get; set; }

        public bool AllowBlank { get; set; }

        public string Prompt { get; set; }

        public bool PromptUser { get; set; } = true;

        public bool Visible { get; set; } = true;

        public bool AreValidValuesQueryBased { get; set; }

        /// <summary>The allowed values; null when any value may be typed.</summary>
        public IList<ValidValue> ValidValues { get; set; }

        public IList<string> Values { get; } = new List<string>();
    }

    public class ReportParameterInfoCollection : List<ReportParameterInfo>
    {
        public ReportParameterInfo this[string name]
        {
            get { return Find(p => p.Name == name); }
        }
    }
}
