// Stands in for the part of mmc.exe that shows a form view (MMC 3.0 SDK, FormViewDescription): it
// creates the view and its control from their types, hands the view to the control
// (IFormViewControl.Initialize), initializes the view for its scope node and shows it.
using System;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    public static class FormViewHost
    {
        public static FormView Show(ScopeNode scopeNode, Type viewType, Type controlType)
        {
            FormView view = (FormView)Activator.CreateInstance(viewType);
            // The view belongs to its node before its control is made and handed the view, as in mmc.exe.
            view.ScopeNode = scopeNode;
            Control control = (Control)Activator.CreateInstance(controlType);
            view.Control = control;
            IFormViewControl formViewControl = control as IFormViewControl;
            if (formViewControl != null)
                formViewControl.Initialize(view);
            view.Initialize(scopeNode);
            view.Show();
            return view;
        }
    }
}
