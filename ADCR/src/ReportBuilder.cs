/*
 * Builds the title and description text of an audit report from three inputs given to the
 * constructor: per-controller audit data, a list of EllaVanError entries and a domain-level error
 * string. GetTitle summarises which kinds of error occurred and appends a closing message when any
 * did. GetDescription lists the EllaVanError messages grouped by location, then adds the
 * per-controller error blocks from createErrorsString. Both methods use areErrors to decide
 * whether any controller reported errors.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Audit;


/// <summary>
/// Provides methods for creating a report
/// </summary>
internal sealed class ReportBuilder : IPageInfo
{
    private List<DomainControllerAuditData> _dcAuditData = null;
    private List<EllaVanError> _ellaVanErrors = null;
    private string _domainErrorString = string.Empty;
    private string _reportTitle = string.Empty;

    public ReportBuilder(string reportTitle, List<DomainControllerAuditData> dcAuditData, List<EllaVanError> ellaVanErrors, string domainErrorString)
    {
        _dcAuditData = dcAuditData;
        _ellaVanErrors = ellaVanErrors;
        _domainErrorString = domainErrorString;
        _reportTitle = reportTitle;
    }

    /// <summary>
    /// Creates Errors String
    /// </summary>
    /// <returns></returns>
    private string createErrorsString()
    {
        var strResult = new StringBuilder();

        // Only controllers with at least one error get a block: a header with the controller name,
        // a second message line, then one line per error message.
        foreach (DomainControllerAuditData errors in _dcAuditData)
        {
            if (errors.Errors.Count > 0)
            {
                strResult.Append(Environment.NewLine + Messages.GetMessage045() + errors.DcName);
                strResult.Append(Environment.NewLine);
                strResult.Append(Messages.GetMessage047());
                strResult.Append(Environment.NewLine);

                foreach (var serviceRecord in errors.Errors)
                {
                    strResult.Append(serviceRecord.Message + Environment.NewLine);
                }
            }
        }

        return strResult.ToString();
    }

    /// <summary>
    /// Creates the execution status of Auditing_Report.
    /// </summary>
    /// <returns>The execution status of Auditing_Report.</returns>
    public string GetTitle()
    {
        string strErrorText = string.Empty;
        bool isErrorOccurred = false;

        // Each error source found adds its own formatted line, prefixed by a newline, so up to
        // three lines can build up before the closing message.
        if (!string.IsNullOrEmpty(_domainErrorString))
        {
            strErrorText += String.Format(StringTable.aaz(-1082638200), Environment.NewLine, string.Format(Messages.GetMessage021(), _domainErrorString));
            isErrorOccurred = true;
        }
        if (areErrors(_dcAuditData))
        {
            strErrorText += String.Format(StringTable.aaz(-1082638200), Environment.NewLine, string.Format(Messages.GetMessage020(), _domainErrorString));
            isErrorOccurred = true;
        }
        if (_ellaVanErrors.Count > 0)
        {
            strErrorText += String.Format(StringTable.aaz(-1082638200), Environment.NewLine, Messages.GetMessage025());
            isErrorOccurred = true;
        }
        // The closing message is added once, however many of the three checks matched; with no
        // errors the result is empty.
        if (isErrorOccurred)
        {
            strErrorText += Messages.GetMessage026() +
                                Environment.NewLine + Environment.NewLine;
        }
        return strErrorText;
    }

    /// <summary>
    /// Provides EllaVanError message convertion to simple data
    /// </summary>
    /// <param name="errorMessage"></param>
    /// <returns></returns>
    private string convertErrorMessage(string errorMessage)
    {
        return TextSanitizer.ToPlainText(errorMessage);
    }

    /// <summary>
    /// Creates the string that contains error information in order to output it to the Console_Report.
    /// </summary>
    /// <returns>The string that contains error information in order to output it to the Console_Report.</returns>
    public string GetDescription()
    {
        StringBuilder sbErrors = new StringBuilder();
        if (_ellaVanErrors.Count > 0 || areErrors(_dcAuditData))
        {
            sbErrors.Append(Messages.GetMessage024());
            string location = string.Empty;
            // This sorts the caller's list in place, because the field holds the same list
            // reference. Sorting puts equal locations next to each other, so each location heading
            // is written once. For example, locations B, A, B become A, B, B and produce headings
            // A and B.
            _ellaVanErrors.Sort((left, right) => left.Location.CompareTo(right.Location));
            foreach (EllaVanError error in _ellaVanErrors)
            {
                // Because location starts empty, errors whose Location is an empty string get no
                // heading.
                if (!error.Location.Equals(location))
                {
                    sbErrors.Append(Environment.NewLine + Environment.NewLine + String.Format(Messages.GetMessage023(), error.Location));
                    location = error.Location;
                }
                sbErrors.Append(Environment.NewLine + convertErrorMessage(error.Message));
            }
        }
        // These appends run even when no errors exist, so the result is then just a newline plus
        // createErrorsString's output, which is empty in that case.
        sbErrors.Append(Environment.NewLine);

        sbErrors.Append(createErrorsString());

        return sbErrors.ToString();
    }

    /// <summary>
    /// Provides determination of occurred errors in list
    /// </summary>
    /// <param name="dcAuditData"></param>
    /// <returns></returns>
    private bool areErrors(List<DomainControllerAuditData> dcAuditData)
    {
        // Returns false for a null or empty list; otherwise it returns true as soon as Find meets
        // a controller whose Errors list is not empty.
        return (dcAuditData != null && dcAuditData.Count > 0) ?
            dcAuditData.Find(dcData => dcData.Errors.Count > 0) != null : false;
    }
} // ReportBuilder
