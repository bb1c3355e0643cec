/*
 * Drives a whole import in a fixed order, with subclasses supplying the data-specific steps.
 * Shared-scope objects and membership come first, then each segment from GetSiteCollections, then
 * a final membership pass, a flush and the finish. An ImportStateSwitcher is told about every
 * stage and decides when segment membership is imported in between and whether a failed segment
 * stops the run. The BulkDataManager is shared by all steps, and its object count shows the
 * switcher how much was added since the last switch. Segment errors that do not stop the run are
 * raised through ImportErrorEvent, tagged with the item name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Common.SitLib.Utils;

using Ellavan.Common.SitLib.Upload.DataBase;

namespace Ellavan.Common.SitLib.Upload.Importer.Common
{
	public abstract class CommonImporter
	{
		#region Fields
		protected BulkDataManager bdm;

		protected readonly ITraceLogger trace;

		protected string mpItemName;
		protected readonly ICancellationToken cancellationToken;

		protected ImportStateSwitcher switcher;
		#endregion

		#region Abstract Methods
		/// <summary>
		/// Each segment gives an id string, used when reporting its failure to the switcher, and a
		/// computer name, which is registered with the data manager before any segment objects are
		/// imported.
		/// </summary>
		protected interface ISegmentInfo
		{
			string SegmentIdString { get; }
			string ConfObjectComputerName { get; }
		}

		protected abstract void ImportSharedScopeObjects();
		protected abstract void ImportSharedScopeMembership();

		protected abstract void ImportSiteCollectionObjects(CommonImporter.ISegmentInfo sci);
		protected abstract void ImportSiteCollectionScopeMembership();

		protected abstract ICollection<CommonImporter.ISegmentInfo> GetSiteCollections();

		protected abstract void OnScImportError(CommonImporter.ISegmentInfo isci, Exception ex);
		protected abstract Exception CreateSiteCollectionImportException(CommonImporter.ISegmentInfo isci, Exception ex);
		#endregion

		#region ctor(s)
		public CommonImporter(string mpItemName, BulkDataManager bdm, ImportStateSwitcher switcher, ICancellationToken ct, ITraceLogger trace)
		{
			this.mpItemName = mpItemName;
			this.bdm = bdm;

			this.switcher = switcher;

			this.cancellationToken = ct;
			this.trace = trace;
		}
		#endregion

		/// <summary>
		/// Imports data
		/// </summary>
		public void Import()
		{
			// The switcher receives the data manager before any import step runs.
			switcher.Init(bdm);

			ImportSharedScopeObjects();
			ImportSharedScopeMembership();
			switcher.OnSharedScopeObjectsImport(bdm);

			// GetSiteCollections is called here and again for the loop. csc.Count is used as the
			// total in the loop, so both calls need to yield the same segments.
			var scs = new List<CommonImporter.ISegmentInfo>(GetSiteCollections());

			var csc = new List<string>(scs.ConvertAll(
				i => i.ConfObjectComputerName
			));
			bdm.AddComputers(csc);

			var import = new List<string>();
			int index = 0;
			// ocnt is the object count at the last switch. For example, 1200 objects now against
			// 1000 at the last switch tells the switcher 200 were added.
			int ocnt = bdm.ObjectCount;
			foreach (CommonImporter.ISegmentInfo item in GetSiteCollections())
			{
				try
				{
					cancellationToken.ThrowIfCancellationRequested();
					ImportSiteCollectionObjects(item);
					import.Add(item.ConfObjectComputerName);
					switcher.OnScImport(index, csc.Count);
				}
				catch (OperationCanceledException)
				{
					// Cancellation is rethrown as is instead of being handled as a segment
					// failure.
					throw;
				}
				catch (Exception ex)
				{
					// Checked again so that a failure that coincides with cancellation ends the
					// import instead of being reported as a segment error.
					cancellationToken.ThrowIfCancellationRequested();
					OnScImportError(item, ex);
					// The switcher decides whether a segment failure stops the whole import: false
					// stops it; otherwise the error is reported and the loop continues.
					if (!switcher.OnScImportError(bdm, item.SegmentIdString, ex))
					{
						throw;
					}
					RaiseImportErrorEvent(SeverityLevel.Error, CreateSiteCollectionImportException(item, ex));
				}
				// Advances for failed segments too, so OnScImport gets the zero-based position of
				// the segment just imported out of csc.Count.
				index++;

				// import holds only the segments imported successfully since the last switch.
				// After a switch their membership is imported, the list is emptied and the object
				// baseline is reset.
				if (switcher.IsScObjectsSwitchRequired(import.AsReadOnly(), csc.Count, bdm.ObjectCount - ocnt))
				{
					ImportSiteCollectionScopeMembership();
					switcher.OnScObjectSwitch(bdm, import.AsReadOnly());
					import.Clear();

					ocnt = bdm.ObjectCount;
				}
			}

			// Imports membership for segments left after the last switch. It also runs when none
			// are left.
			ImportSiteCollectionScopeMembership();
			switcher.OnScObjectSwitch(bdm, import);
			
			PostImportSegments();

			// Flush follows the last import step and comes before End.
			bdm.Flush();

			switcher.End(bdm, csc);
		}

		protected virtual void PostImportSegments()
		{
		}

		protected void RaiseSchemaViolationImportErrorEvent(SeverityLevel severity)
		{
			RaiseImportErrorEvent(severity, new SnapshotSchemaViolationException());
		}
		#region Event

		public event ImportErrorEventHandler ImportErrorEvent;

		protected virtual void RaiseImportErrorEvent(SeverityLevel severity, Exception ex)
		{
			// With no subscriber the error is dropped without notice.
			if (this.ImportErrorEvent != null)
			{
				this.ImportErrorEvent(this, this.mpItemName, severity, ex);
			}
		}
		#endregion
	}
}
