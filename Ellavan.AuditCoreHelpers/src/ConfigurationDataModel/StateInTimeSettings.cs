/*
 * Holds point-in-time collection settings as plain properties, with no validation between them.
 */
namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    public class StateInTimeSettings
    {
        private bool _enabled;

        private bool _incrementalUpdate;

        /// <summary>
        /// No range check is made: zero, the default, and negative values are stored unchanged.
        /// </summary>
        private int _importDays;

        private bool _effectivePermissions;

        public bool Enabled
        {
            get => this._enabled;
            set => this._enabled = value;
        }

        public bool IncrementalUpdate
        {
            get => this._incrementalUpdate;
            set => this._incrementalUpdate = value;
        }

        public int ImportDays
        {
            get => this._importDays;
            set => this._importDays = value;
        }

        public bool EffectivePermissions
        {
            get => this._effectivePermissions;
            set => this._effectivePermissions = value;
        }
    }
}
