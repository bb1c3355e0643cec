/*
 * Turns an AD change whose details carry a GPO status value into a group policy change record that
 * shows the old and new status as localized text. ConvertTo first builds the base record through
 * InternalConvertTo. It then parses both raw values as integers and attaches one container, titled
 * with the general header and general detail header texts, that holds a single detail entry. The
 * status text comes from two bits of the parsed number. All strings are read from the report
 * generator's ResourceManager, which the base class keeps.
 */
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using System.Collections.Generic;
using GroupPolicyReportingLib=GPReportingLib;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    // ReSharper disable ArrangeThisQualifier

    /// <summary>
    /// Преобразует данные из ADChangeDetails в GPChangeDetails для
    /// DisplayName гроупполиси события типа GpoStatus
    /// </summary>
    internal class GpoStatusChangeConvertor : GroupPolicyChangeConvertor
    {
        /// <summary>
        /// The generator is handed to the base class, which keeps only its ResourceManager for
        /// every text lookup below.
        /// </summary>
        public GpoStatusChangeConvertor(GroupPolicyReportingLib.IGroupPolicyReportGenerator reportGenerator)
            : base(reportGenerator)
        {
        }

        #region Implementation of IGpoStatusChangeConvertor

        /// <summary>
        /// Converts the main info and also GpoStatus change information to generate GPChangeDetails record
        /// </summary>
        /// <param name="data">The data that contains main gpo info.</param>
        /// <param name="change">The ad change.</param>
        /// <param name="details">The ad change details.</param>
        /// <returns>
        /// GPChangeDetails with filled information about names modified;.
        /// </returns>
        public override IEnumerable<GPChangeElem> ConvertTo(GpConvertorData data, ADChangeElem change, ADChangeDetails details)
        {
            // The base record already carries the GPO guid, display name, time, change type and
            // subjects copied from the AD change; only the container list is set here.
            var gpChange = InternalConvertTo(data, change, details);
            // A missing or non-numeric value parses to null and is shown as an empty string, so a
            // change with no old value still gets a one-item OldValue list.
            var newStatus = ParseGpoStatus(details.strNewVal);
            int? oldStatus = ParseGpoStatus(details.strOldVal);
            // Assigning a fresh list means exactly one container is attached, whatever the base
            // record held before.
            gpChange.arrGPChangeContainer = new List<GPChangeContainer>
            {
                new GPChangeContainer
                {
                    ctChangeType = change.ctChangeType,
                    Path = GpReportingResourceManager.GetString(
                        GroupPolicyReportingLib.GroupPolicyReportingResourceManagerConst.
                            GeneralHeaderText) +
                        // ReSharper disable once LocalizableElement
                        " - " +
                        GpReportingResourceManager.GetString(
                            GroupPolicyReportingLib.GroupPolicyReportingResourceManagerConst.
                                GeneralDetailHeaderText),
                    arrGPChangeDetails = new List<GPChangeDetails>
                    {
                        new GPChangeDetails
                        {
                            strName = GpReportingResourceManager.GetString(
                                GroupPolicyReportingLib.GroupPolicyReportingResourceManagerConst.
                                    GpoStatusText),
                            ctChangeType = change.ctChangeType,
                            Value = new List<string>
                            {
                                GetGpoStatusText(newStatus)
                            },
                            OldValue = new List<string>
                            {
                                GetGpoStatusText(oldStatus)
                            }

                        }
                    },

                }

            };
            return new[]
            {
                gpChange
            };
        }
        private int? ParseGpoStatus(string value)
        {
            int status;
            // TryParse yields null instead of throwing; for example "3" gives 3 and "" gives null.
            return int.TryParse(value, out status) ? (int?)status : null;
        }
        private string GetGpoStatusText(int? status)
        {
            if (!status.HasValue)
                return string.Empty;
            // Bit value 2 set means computer settings are disabled, and bit value 1 set means user
            // settings are disabled. Tracing the branches: 0 gives all enabled, 1 the
            // user-disabled text, 2 the computer-disabled text, and 3 all disabled. Higher bits
            // are ignored, so 4 also reads as all enabled.
            bool computerEnabled = (status & 2) == 0;
            bool userEnabled = (status & 1) == 0;
            return userEnabled && computerEnabled
                ? GpReportingResourceManager.GetString(
                    GroupPolicyReportingLib.GroupPolicyReportingResourceManagerConst.
                        GpoStatusAllEnabledText)
                : userEnabled
                    ? GpReportingResourceManager.GetString(
                        GroupPolicyReportingLib.GroupPolicyReportingResourceManagerConst.
                            GpoStatusComputerDisabledText)
                    : computerEnabled
                        ? GpReportingResourceManager.GetString(
                            GroupPolicyReportingLib.GroupPolicyReportingResourceManagerConst.
                                GpoStatusUserDisabledText)
                        : GpReportingResourceManager.GetString(
                            GroupPolicyReportingLib.GroupPolicyReportingResourceManagerConst.
                                GpoStatusAllDisabledText);
        }

        #endregion
    }
    // ReSharper restore ArrangeThisQualifier
}
