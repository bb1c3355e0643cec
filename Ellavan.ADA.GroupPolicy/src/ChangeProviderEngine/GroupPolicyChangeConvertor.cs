using System.Collections.Generic;
using System.Resources;
using GroupPolicyReportingLib = GPReportingLib;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    // ReSharper disable ArrangeThisQualifier

    /// <summary>
    /// The group policy change convertor.
    /// </summary>
    abstract class GroupPolicyChangeConvertor : IGroupPolicyChangeConvertor
    {
        private readonly ResourceManager _resourceManager;
        protected GroupPolicyChangeConvertor(GroupPolicyReportingLib.IGroupPolicyReportGenerator reportGenerator)
        {
            // The resource manager is taken once at construction, so all labels come from the
            // report generator passed in.
            _resourceManager = reportGenerator.ResourceManager;
        }
        protected ResourceManager GpReportingResourceManager
        {
            get
            {
                var instance = this;
                return instance._resourceManager;
            }
        }

        #region Implementation of IGroupPolicyChangeConvertor

        /// <summary>
        /// Converts the main info and also change information to generate GPChangeDetails record
        /// </summary>
        /// <param name="data">The group policy instance.</param>
        /// <param name="change">the change.</param>
        /// <param name="details">the change details.</param>
        /// <returns>
        /// GPChangeDetails with filled information about names modified;.
        /// </returns>
        public virtual IEnumerable<GPChangeElem> ConvertTo(GpConvertorData data,
            ADChangeElem change, ADChangeDetails details)
        {
            // The base class gives one entry per change and ignores the details. Subclasses
            // override this to add container data.
            return new[]
            {
                InternalConvertTo(data, change, details)
            };
        }
        /// <summary>
        /// Converts to.
        /// </summary>
        /// <param name="change">The change.</param>
        /// <returns></returns>
        public static GPChangeElem ConvertTo(ADChangeElem change)
        {
            // This builds an entry from the directory change alone. The change Name is used as
            // both guid and display name until a resolver replaces the display name.
            var gp = new GPChangeElem();
            gp.strGPOGuid = change.Name;
            gp.ctChangeType = change.ctChangeType;
            gp.strGPODisplayName = change.Name;
            gp.whenChanged = change.ModificationTime;
            gp.DuplicateId = change.DuplicateId;
            // Subjects are added to the list the new element already holds, not assigned, so that
            // list has to exist when the element is constructed.
            gp.Subjects.AddRange(change.Subjects);
            return gp;
        }


        #endregion


        // ReSharper disable once InconsistentNaming
        protected GPChangeElem InternalConvertTo(GpConvertorData data, 
            ADChangeElem change, ADChangeDetails details)
        {
            // data and details are not used here, so every subclass starts from the same basic
            // entry.
            var source = change;
            var converted = ConvertTo(source);
            return converted;
        }
    }
    // ReSharper restore ArrangeThisQualifier
}
