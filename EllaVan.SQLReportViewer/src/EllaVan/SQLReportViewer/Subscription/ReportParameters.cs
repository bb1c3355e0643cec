// Types of namespace EllaVan.SQLReportViewer.Subscription that the part declares but lost, written from
// their callers: the parameters of a report as the filters page and the subscription wizard edit them
// (ReportParametersSet of ReportParameterInfoEx), and the handlers that change a set and build the filter
// controls for it (ReportParametersHandler and the ones ReportUserControl chains in a
// ReportParametersManager).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Xml.Serialization;
using EllaVan.SnapInLib;
using EllaVanLib;
using EllaVanLib.DBSaver;
using Microsoft.Reporting.WinForms;

namespace EllaVan.SQLReportViewer.Subscription
{
    /// <summary>A value a parameter may take: the text shown and the value sent to the report server.</summary>
    public class ReportParameterValidValue
    {
        public ReportParameterValidValue()
        {
        }

        public ReportParameterValidValue(string label, string value)
        {
            Label = label;
            Value = value;
        }

        public string Label { get; set; }

        public string Value { get; set; }

        public override string ToString()
        {
            return Label;
        }
    }

    /// <summary>A report parameter with the values chosen for it (a subscription stores these).</summary>
    public class ReportParameterInfoEx
    {
        public ReportParameterInfoEx()
        {
            Values = new List<ReportParameterValidValue>();
            DefaultValues = new List<string>();
            DefaultValue = new ReportParameterValidValue(string.Empty, string.Empty);
            Visible = true;
        }

        public ReportParameterInfoEx(ReportParameterInfo info) : this()
        {
            Name = info.Name;
            DisplayName = string.IsNullOrEmpty(info.Prompt) ? info.Name : info.Prompt;
            DataType = info.DataType;
            MultiValue = info.MultiValue;
            MultiChoice = SharedFuncs.IsParameterMultiChoice(info);
            IsQueryBased = info.AreValidValuesQueryBased;
            if (info.ValidValues != null)
                foreach (ValidValue value in info.ValidValues)
                    Values.Add(new ReportParameterValidValue(value.Label, value.Value));
            if (info.Values.Count > 0)
            {
                DefaultValues.AddRange(info.Values);
                ReportParameterValidValue known = Values.Find(v => v.Value == info.Values[0]);
                DefaultValue = known != null ? new ReportParameterValidValue(known.Label, known.Value) : new ReportParameterValidValue(info.Values[0], info.Values[0]);
            }
        }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public ParameterDataType DataType { get; set; }

        public bool MultiValue { get; set; }

        /// <summary>Several of the valid values may be picked at once.</summary>
        public bool MultiChoice { get; set; }

        /// <summary>The valid values come from a query of the report.</summary>
        public bool IsQueryBased { get; set; }

        public bool Visible { get; set; }

        /// <summary>The valid values (empty: any value may be typed).</summary>
        public List<ReportParameterValidValue> Values { get; set; }

        /// <summary>The chosen value of a single-choice parameter.</summary>
        public ReportParameterValidValue DefaultValue { get; set; }

        /// <summary>The chosen values of a multi-choice parameter.</summary>
        public List<string> DefaultValues { get; set; }

        /// <summary>The chosen value(s) as text, for the wizard's summary.</summary>
        [XmlIgnore]
        public string SummaryString
        {
            get
            {
                if (MultiChoice)
                    return string.Join(", ", DefaultValues.ConvertAll(v => LabelOf(v)).ToArray());
                return DefaultValue == null ? string.Empty : (DefaultValue.Label ?? DefaultValue.Value);
            }
        }

        private string LabelOf(string value)
        {
            ReportParameterValidValue known = Values.Find(v => v.Value == value);
            return known != null ? known.Label : value;
        }

        /// <summary>The value(s) to send to the report server.</summary>
        public ReportParameter ToReportParameter()
        {
            if (MultiChoice)
                return new ReportParameter(Name, DefaultValues.ToArray(), Visible);
            return new ReportParameter(Name, DefaultValue == null ? null : DefaultValue.Value, Visible);
        }
    }

    /// <summary>The parameters of one report, in the report's order.</summary>
    public class ReportParametersSet
    {
        public ReportParametersSet()
        {
            ReportParameters = new List<ReportParameterInfoEx>();
        }

        public ReportParametersSet(ReportParameterInfoCollection parameters) : this()
        {
            if (parameters != null)
                foreach (ReportParameterInfo info in parameters)
                    ReportParameters.Add(new ReportParameterInfoEx(info));
        }

        public List<ReportParameterInfoEx> ReportParameters { get; set; }

        public List<ReportParameter> ToReportParameterList()
        {
            return ReportParameters.ConvertAll(p => p.ToReportParameter());
        }
    }

    /// <summary>
    /// Changes a parameter set (ProcessParameters: in place, returning it, so handlers chain) and builds
    /// the filter controls for the visible parameters: a label and a control named after the parameter,
    /// holding the parameter in a ParameterHolder; GetParametersByControlSet reads the controls back.
    /// </summary>
    public abstract class ReportParametersHandler
    {
        public virtual ReportParametersSet ProcessParameters(ReportParametersSet parametersSet)
        {
            return parametersSet;
        }

        public virtual Dictionary<Label, Control> GetControlSet(ReportParametersSet parametersSet)
        {
            Dictionary<Label, Control> controls = new Dictionary<Label, Control>();
            foreach (ReportParameterInfoEx parameter in ProcessParameters(parametersSet).ReportParameters)
            {
                if (!parameter.Visible)
                    continue;
                Label label = new Label { Text = parameter.DisplayName ?? parameter.Name, AutoSize = true };
                Control control = CreateControl(parameter);
                control.Name = parameter.Name;
                ParameterHolder holder = new ParameterHolder();
                holder.SetParameter(parameter);
                holder.SetVisible(parameter.Visible);
                control.Tag = holder;
                controls.Add(label, control);
            }
            return controls;
        }

        public virtual ReportParametersSet GetParametersByControlSet(ReportParametersSet parametersSet, Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                ParameterHolder holder = control.Tag as ParameterHolder;
                if (holder != null && parametersSet.ReportParameters.Contains(holder.GetParameter()))
                    ParameterValueBinder.ApplyParameterValue(holder.GetParameter(), control, parametersSet);
            }
            return parametersSet;
        }

        private static Control CreateControl(ReportParameterInfoEx parameter)
        {
            string text = parameter.DefaultValue == null ? string.Empty : parameter.DefaultValue.Value;
            if (parameter.MultiChoice)
            {
                CheckedComboBox box = new CheckedComboBox { Width = 200 };
                foreach (ReportParameterValidValue value in parameter.Values)
                    box.Values.Add(new CheckedComboBoxItem { Text = value.Label, Value = value.Value, Checked = parameter.DefaultValues.Contains(value.Value) });
                return box;
            }
            if (parameter.Values.Count > 0 && !parameter.MultiValue)
            {
                ComboBox box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
                foreach (ReportParameterValidValue value in parameter.Values)
                {
                    box.Items.Add(value);
                    if (value.Value == text)
                        box.SelectedItem = value;
                }
                return box;
            }
            switch (parameter.DataType)
            {
                case ParameterDataType.Integer:
                case ParameterDataType.Float:
                    return new CNumericTextBox { Text = text, Width = 200 };
                default:
                    return new TextBox { Text = text, Width = 200 };
            }
        }
    }

    /// <summary>Runs its handlers in turn on a set.</summary>
    public class ReportParametersManager : ReportParametersHandler
    {
        public ReportParametersManager()
        {
            HandlerList = new List<ReportParametersHandler>();
        }

        public List<ReportParametersHandler> HandlerList { get; private set; }

        public override ReportParametersSet ProcessParameters(ReportParametersSet parametersSet)
        {
            foreach (ReportParametersHandler handler in HandlerList)
                parametersSet = handler.ProcessParameters(parametersSet);
            return parametersSet;
        }
    }

    /// <summary>Hides the parameters whose names are, or start with, one of the given names.</summary>
    public class ReportParametersHandlerExludeHidden : ReportParametersHandler
    {
        private readonly List<string> excluded;

        public ReportParametersHandlerExludeHidden(List<string> excludedParameters)
        {
            excluded = new List<string>(excludedParameters);
        }

        public override ReportParametersSet ProcessParameters(ReportParametersSet parametersSet)
        {
            foreach (ReportParameterInfoEx parameter in parametersSet.ReportParameters)
                if (excluded.Exists(name => parameter.Name.StartsWith(name, StringComparison.OrdinalIgnoreCase)))
                    parameter.Visible = false;
            return parametersSet;
        }
    }

    /// <summary>
    /// Fills the session parameters that ReportUserControl hides: RSTypeIdParameter gets the product's
    /// data code and ProductNameRSTypeIdParameter the product name.
    /// </summary>
    public class ReportSessionHandler : ReportParametersHandler
    {
        private readonly string productName;
        private readonly string managedObjectName;
        private readonly DataSaveflg productCode;

        public ReportSessionHandler(string productName, string managedObjectName, DataSaveflg productCode)
        {
            this.productName = productName;
            this.managedObjectName = managedObjectName;
            this.productCode = productCode;
        }

        public override ReportParametersSet ProcessParameters(ReportParametersSet parametersSet)
        {
            foreach (ReportParameterInfoEx parameter in parametersSet.ReportParameters)
            {
                if (parameter.Name.Equals("ProductNameRSTypeIdParameter", StringComparison.OrdinalIgnoreCase))
                    parameter.DefaultValue = new ReportParameterValidValue(productName, productName);
                else if (parameter.Name.Equals("RSTypeIdParameter", StringComparison.OrdinalIgnoreCase))
                {
                    string code = ((int)productCode).ToString(CultureInfo.InvariantCulture);
                    parameter.DefaultValue = new ReportParameterValidValue(code, code);
                }
            }
            return parametersSet;
        }
    }

    /// <summary>Marks the parameters whose valid values come from a query of the report.</summary>
    public class QueryBasedParametersHandler : ReportParametersHandler
    {
        /// <summary>Name prefixes of the query-based parameters that get no filter of their own.</summary>
        public static List<string> ParametersPrefixes
        {
            get { return new List<string>(); }
        }
    }
}

/// <summary>The value a query-based parameter holds until the user picks one (ParameterValidator).</summary>
internal static class QueryBasedParameterConstants
{
    public const string HiddenQueryBasedParameterDefaultValue = "<Select a Value>";
}

internal enum ParameterInputMode
{
    Text,
    List
}
