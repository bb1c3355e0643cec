/*
 * Supplies a management console form view whose show step does nothing.
 */
using Microsoft.ManagementConsole;

namespace EllaVan.ELMChangeReporterProvider
{
    public class RuleFormView : FormView
    {
        #region Overriden Methods

        protected override void OnShow()
        {
        }

        #endregion
    }
}
