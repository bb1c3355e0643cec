/*
 * Copies a user's input from a form control back into a report parameter's defaults. Single-value
 * and Boolean parameters take the control's text. Other multi-value parameters take either every
 * checked item of a checked combo box or the selected item of a plain combo box. The two list
 * delegates are created once and cached in static fields.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EllaVan.SnapInLib;
using EllaVan.SQLReportViewer.Subscription;


internal static partial class ParameterValueBinder {
    
    private static Predicate<CheckedComboBoxItem> checkedItemPredicate;
    
    private static Converter<CheckedComboBoxItem, string> itemValueConverter;

    public static void ApplyParameterValue(ReportParameterInfoEx parameter, Control control, ReportParametersSet parametersSet) {
        ParameterInputMode mode = ParameterInputMode.Text;

        // A Boolean parameter flagged multi-value still takes the Text path, so its whole value
        // comes from control.Text.
        if (parameter.MultiValue && parameter.DataType != Microsoft.Reporting.WinForms.ParameterDataType.Boolean) {
            mode = ParameterInputMode.List;
        }
        switch (mode) {
            default: return;
            case ParameterInputMode.Text:
                ApplyTextValue(parameter, control);
                return;
            case ParameterInputMode.List:
                ApplyListValue(parameter, control);
                return;
        }
    }

    private static void ApplyTextValue(ReportParameterInfoEx parameter, Control control) {
        parameter.DefaultValue.Value = control.Text;
    }

    private static void ApplyListValue(ReportParameterInfoEx parameter, Control control) {
        ICheckedComboBoxDataSource dataSource = default(ICheckedComboBoxDataSource);

        if (parameter.MultiChoice) {
            // A control that does not implement the checked data source leaves the parameter
            // unchanged, with no error.
            dataSource = control as ICheckedComboBoxDataSource;
            if (dataSource == null) {
                return;
            }
            if (checkedItemPredicate == null) {
                checkedItemPredicate = IsChecked;
            }
            // Keeps checked items in their list order. For example, items A (checked), B and C
            // (checked) give DefaultValues ["A-value", "C-value"].
            List<CheckedComboBoxItem> checkedItems = dataSource.Values.FindAll(checkedItemPredicate);

            if (itemValueConverter == null) {
                itemValueConverter = GetItemValue;
            }
            // Replaces DefaultValues with a new list every time. If nothing is checked, the result
            // is an empty list.
            parameter.DefaultValues = checkedItems.ConvertAll(itemValueConverter);
        }else {
            // The control must be a ComboBox whose selected item is a ReportParameterValidValue,
            // or the casts throw.
            parameter.DefaultValue = (ReportParameterValidValue)((ComboBox)control).SelectedItem;
        }
    }

    private static bool IsChecked(CheckedComboBoxItem item) {
        return item.Checked;
    }

    private static string GetItemValue(CheckedComboBoxItem item) {
        return item.Value;
    }
}
