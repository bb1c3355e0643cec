/*
 * Contract for turning one AD change element and one of its details, together with the convertor's
 * input data, into group policy change elements. The result is a sequence, so one input pair may
 * yield none, one or several GPChangeElem items.
 */
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.AuditTypes;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.BlockingTask;
using Ellavan.ADA.Common.ConfigFiles;
using Ellavan.ADA.Common.DSAL;
using Ellavan.ADA.Common.RecoveryEngine;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Windows;
using Ellavan.ADA.GroupPolicy.ChangeProviderEngine;
using Ellavan.ADA.GroupPolicy.ChangeProviders;
using Ellavan.ADA.GroupPolicyReportingLibrary;
using Ellavan.ADA.GroupPolicyReportingLibrary.Reporting.Builder.Common;
using Ellavan.ADA.GroupPolicyReportingLibrary.Reporting.HtmlToChanges;
using Ellavan.ADA.GroupPolicyReportingLibrary.Reporting.Reader;
using Ellavan.ADA.GroupPolicyReportingLibrary.Reporting.Reader.Common;
using Ellavan.ADA.GroupPolicyReportingLibrary.SDDL;
using Ellavan.Auditing.Data;
using Ellavan.Auditing.Data.ActivityRecord;
using Ellavan.Auditing.Diagnostics;
using Ellavan.Auditing.Infrastructure;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.Resources;
using Ellavan.Common.Verification;
using Ellavan.Common.Windows;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    interface IGroupPolicyChangeConvertor
    {
        /// <summary>
        /// Callers should enumerate the whole result rather than expect a single element for each
        /// detail.
        /// </summary>
        IEnumerable<GPChangeElem> ConvertTo(GpConvertorData data, ADChangeElem StaChange, ADChangeDetails StaChangeDetail);
    }
}
