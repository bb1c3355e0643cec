/*
 * Three report parameter handlers, each of which takes a ReportParametersSet, changes matching
 * parameters in place and returns the same set. ParameterValueOverrider picks a new default for
 * each named parameter from its own list of values, by index. ParameterHider hides parameters
 * whose names are listed, ignoring case. ParameterDefaultSetter hides parameters whose names start
 * with a looked-up prefix and gives them one fixed default.
 */
using System;

using System.Collections.Generic;
using EllaVan.SQLReportViewer.Subscription;

internal sealed class ParameterValueOverrider : ReportParametersHandler
{
    private Dictionary<string, int> _ParametersToSubscriptionDefault;

    public ParameterValueOverrider(Dictionary<string, int> parametersToDefaultsMap)
    {
        // Copies the map, so later changes to the caller's dictionary do not affect this handler.
        // The copy uses the default comparer, so name lookups here are case-sensitive.
        _ParametersToSubscriptionDefault = new Dictionary<string, int>(parametersToDefaultsMap);
    }


    private bool ProcessParameter(ReportParameterInfoEx param)
    {
        return _ParametersToSubscriptionDefault.ContainsKey(param.Name);
    }

    /// <summary>
    /// Process parameters
    /// </summary>
    public override ReportParametersSet ProcessParameters(ReportParametersSet parameters)
    {
        parameters.ReportParameters.ForEach(delegate(ReportParameterInfoEx param)
                    {
                        if (ProcessParameter(param)) 
                        {
                            // The mapped int is an index into the parameter's Values. For example,
                            // a mapping of 2 makes the third value the default.
                            CustomizeParameter(param, _ParametersToSubscriptionDefault[param.Name]);
                        }
                    });
        return parameters;
    }


    private void CustomizeParameter(ReportParameterInfoEx param, int newDefaultValueIndex)
    {
        param.DefaultValue = param.Values[newDefaultValueIndex];
    }
}

/// <summary>
/// Hides the parameters whose names are in the given list
/// </summary>
internal sealed class ParameterHider : ReportParametersHandler
{
    private List<string> _ParametersToBeHidden = new List<string>();

    public ParameterHider(IEnumerable<string> parametersToBeHidden)
    {
        _ParametersToBeHidden.AddRange(parametersToBeHidden);
    }

    private bool Match(ReportParameterInfoEx param)
    {
        // Unlike the overrider, this match ignores case under the current culture, so a listed
        // "Region" also hides "region".
        return _ParametersToBeHidden.Exists(delegate(String s) { return param.Name.Equals(s, StringComparison.CurrentCultureIgnoreCase); });
    }

    /// <summary>
    /// Process parameters
    /// </summary>
    public override ReportParametersSet ProcessParameters(ReportParametersSet parameters)
    {
        parameters.ReportParameters.ForEach(delegate(ReportParameterInfoEx param)
                    {
                        if (Match(param)) param.Visible = false;
                    });
        return parameters;
    }
}

/// <summary>
/// Hides the matching parameters and gives them a fixed default value
/// </summary>
internal sealed class ParameterDefaultSetter : ReportParametersHandler
{
    private string _DefaultValue = string.Empty;

    public ParameterDefaultSetter(string defaultValue)
    {
        _DefaultValue = defaultValue;
    }

    /// <summary>
    /// Process parameters
    /// </summary>
    public override ReportParametersSet ProcessParameters(ReportParametersSet parameters)
    {
        foreach (ReportParameterInfoEx param in parameters.ReportParameters)
        {
            // The prefix test is ordinal and ignores case. Every match gets the same fixed string,
            // passed as both constructor arguments of its default value.
            if (param.Name.StartsWith(StringDecoder.LookupString(-310026875), StringComparison.OrdinalIgnoreCase))
            {
                param.Visible = false;
                param.DefaultValue = new ReportParameterValidValue(_DefaultValue, _DefaultValue);
            }
        }
        return parameters;
    }
}
