/*
 * Rejects validation by throwing a plain Exception carrying the GPMC-missing error text whenever
 * GPMCInstallChecker reports GPMC as not installed.
 */
using System;
using Ellavan.Auditing.Workflow.Interfaces;

namespace Ellavan.ADA.GroupPolicy.Workflow {
    internal class GpmcValidator : IValidator {
        public void Validate() {
            if (!GPMCInstallChecker.IsGPMCInstalled()) {
                throw new Exception(GPMCInstallChecker.Get_NO_GPMC_ErrorText(validate_timeout: false));
            }
        }
    }
}
