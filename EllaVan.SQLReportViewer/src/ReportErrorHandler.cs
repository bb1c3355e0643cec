/*
 * Reacts to report viewer errors by recognising the report server's item-not-found error and
 * asking the user whether to continue. The continue callback runs only when the user answers Yes.
 * Every other error passes through untouched.
 */
using System;
using System.Windows.Forms;


internal static class ReportErrorHandler {
    
    public delegate void ContinueHandler();

    public static void HandleReportError(ContinueHandler onContinue, IWin32Window owner, Microsoft.Reporting.WinForms.ReportErrorEventArgs args) {
        if (!IsItemNotFound(args.Exception)) {
            return;
        }
        if (ConfirmContinue(owner, args.Exception)) {
            onContinue();
        }
    }

    private static bool IsItemNotFound(Exception exception) {
        Microsoft.Reporting.WinForms.ReportServerException serverException = exception as Microsoft.Reporting.WinForms.ReportServerException;

        if (serverException != null) {
            // Exceptions that are not ReportServerException, or that carry any other error code,
            // are ignored.
            return serverException.ErrorCode == ErrorCodes.ItemNotFoundCode;
        }
        return false;
    }

    private static bool ConfirmContinue(IWin32Window owner, Exception exception) {
        // Formats the exception message into the confirmation text, and only a Yes answer counts
        // as confirmation.
        return MessageBox.Show(owner, string.Format(LocalizedResources.ContinueConfirmText(), exception.Message), LocalizedResources.DialogCaption(), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes;
    }
}
