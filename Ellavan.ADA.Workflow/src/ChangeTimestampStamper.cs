/*
 * Fills in change times on a list of change elements and on their details. An entry whose
 * WhenChanged text is empty, or parses to DateTime.MinValue, gets the stamper's fallback time in
 * both text and DateTime form. Other entries keep their text and get its parsed value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using Ellavan.ADA.Common;

using Ellavan.Common.Services.Threading;

internal sealed class ChangeTimestampStamper
{
    private readonly ICancellationToken cancellationToken;
    private readonly DateTime when;
    private string whenText;

    public ChangeTimestampStamper(DateTime when, ICancellationToken cancellationToken = null)
    {
        this.cancellationToken = cancellationToken;
        this.when = when;
    }

    public void ApplyTimestamps(IList<ADChangeElem> diffList)
    {
        try
        {
            // The fallback text is converted once per call. If that fails, a warning is traced and
            // no element is touched.
            this.whenText = ADSnapshot.ConvertDateTimeToString(this.when);
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(ResourceStrings.LookupString(2110820848), ex);
            return;
        }

        foreach (ADChangeElem changeElem in diffList)
        {
            // Cancellation is checked before each element, so it leaves earlier elements already
            // stamped and later ones untouched.
            if (this.cancellationToken != null && this.cancellationToken.IsCancellationRequested)
            {
                return;
            }

            try
            {
                if (string.IsNullOrEmpty(changeElem.WhenChanged))
                {
                    changeElem.WhenChanged = this.whenText;
                    changeElem.@when = this.when;
                }
                else
                {
                    DateTime when = ADSnapshot.ParseDateTimeEx(changeElem.WhenChanged);
                    if (when.Equals(DateTime.MinValue))
                    {
                        changeElem.WhenChanged = this.whenText;
                        changeElem.@when = this.when;
                    }
                    else
                    {
                        changeElem.@when = when;
                    }
                }

                this.FixDetails(changeElem.arrDetails);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(ResourceStrings.LookupString(2110820848), ex);
            }
        }
    }

    /// <summary>
    /// Uses whenText set by ApplyTimestamps. A detail that throws stops the remaining details of
    /// that element.
    /// </summary>
    private void FixDetails(ArrayList details)
    {
        foreach (ADChangeDetails detail in details)
        {
            if (string.IsNullOrEmpty(detail.WhenChanged))
            {
                detail.WhenChanged = this.whenText;
                detail.@when = this.when;
                continue;
            }

            DateTime when = ADSnapshot.ParseDateTimeEx(detail.WhenChanged);
            if (when.Equals(DateTime.MinValue))
            {
                detail.WhenChanged = this.whenText;
                detail.@when = this.when;
            }
            else
            {
                detail.@when = when;
            }
        }
    }
}
