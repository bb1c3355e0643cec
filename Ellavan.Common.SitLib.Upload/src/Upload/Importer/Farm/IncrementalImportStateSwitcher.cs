// Written from its callers (153 SharedScopeImportStateSwitcher, 126 and 147 IncrementalImportStateSwitcher):
// the switcher of incremental imports was lost from this assembly. Like FullImportStateSwitcher it
// flushes at each stage; it asks for a switch once a group of scopes grows past its limits, and it
// names the shared scope that its subclasses set.
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.Importer.Common;
using Ellavan.Common.SitLib.Utils;
using System;
using System.Collections.Generic;

namespace Ellavan.Common.SitLib.Upload.Importer.Farm
{
    public abstract class IncrementalImportStateSwitcher : ImportStateSwitcher
    {
        private readonly int scopeCountDivisor;
        private readonly int maxObjectCount;

        protected IncrementalImportStateSwitcher(string mpItemName, int scopeCountDivisor, int maxObjectCount, ITraceLogger trace)
            : base(mpItemName, trace)
        {
            this.scopeCountDivisor = scopeCountDivisor;
            this.maxObjectCount = maxObjectCount;
        }

        /// <summary>The name of the scope that holds the objects shared between scopes.</summary>
        public string SharedScopeName { get; protected set; }

        /// <summary>The name that scope takes while its import is interrupted.</summary>
        public string SharedScopeInterruptedName { get; protected set; }

        public override void Init(BulkDataManager bdm)
        {
            bdm.Flush();
        }

        public override void OnSharedScopeObjectsImport(BulkDataManager bdm)
        {
            bdm.Flush();
        }

        /// <summary>
        /// A switch is due once the pending group holds a share (1/divisor) of all scopes, or its
        /// objects reach the object limit; a limit of 0 or less is not checked.
        /// </summary>
        public override bool IsScObjectsSwitchRequired(ICollection<string> objectGroupName, int fullScCount, int objectCount)
        {
            if (scopeCountDivisor > 0 && objectGroupName.Count >= Math.Max(fullScCount / scopeCountDivisor, 1))
                return true;
            return maxObjectCount > 0 && objectCount >= maxObjectCount;
        }

        public override void OnScObjectSwitch(BulkDataManager bdm, ICollection<string> objectGroupName)
        {
            bdm.Flush();
        }

        public override void End(BulkDataManager bdm, ICollection<string> actualScList)
        {
            bdm.Flush();
        }

        public override bool UseAclAnchors
        {
            get { return true; }
        }
    }
}
