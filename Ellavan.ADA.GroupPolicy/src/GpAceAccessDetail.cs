using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.GroupPolicy
{
    /// <summary>
    ///     Describes access changes for specific SID
    /// </summary>
    internal class GpAceAccessDetail
    {
        /// <summary>
        /// Stays null for added and removed entries; only modified entries set both sides.
        /// </summary>
        private GpAceAccess oldAccess;
        private GpAceAccess newAccess;
        private ChangeType changeType;

        /// <summary>
        ///     An object that represents actual access for the specific SID
        /// </summary>
        public GpAceAccess NewAce
        {
            get { return newAccess; }
            set { newAccess = value; }
        }

        /// <summary>
        ///     An object that represents expected access for the specific SID
        /// </summary>
        public GpAceAccess OldAce
        {
            get { return oldAccess; }
            set { oldAccess = value; }
        }

        /// <summary>
        ///     Type of change (<see cref="ChangeType"/>), based on analysis of <see cref="NewAce"/> and <see cref="OldAce"/>
        /// </summary>
        public ChangeType Type
        {
            // Set by GpAceAccessDetailReader to Added, Removed or Modified, depending on whether
            // the SID occurs in one list or in both.
            get { return changeType; }
            set { changeType = value; }
        }
    }
}
