/*
 * Lists the permission snapshot sessions stored under a directory, sorted by session time, and
 * answers neighbour, range and exact-time queries over them. The list is built lazily on the first
 * read of Snapshots and then cached, and Refresh rebuilds it from disk, so sessions written later
 * are not seen until then. A missing directory gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IO = System.IO;
using Ellavan.Common.DatabaseServices.StateInTime;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.O365.MailboxPermissions;
using Ellavan.O365.MailboxPermissions.Snapshot;

namespace Ellavan.O365.ExchangeOnline.StateInTime
{
	public class PermissionsSnapshotManager
	{
		private readonly string _path;
		private LinkedList<Snapshot> _snapshots;

		public PermissionsSnapshotManager(string path)
		{
			this._path = path;
		}

		public LinkedList<Snapshot> Snapshots => this._snapshots ?? (this._snapshots = Collect(this._path));

		private static LinkedList<Snapshot> Collect(string path)
		{
			var snaps = new List<Snapshot>();
			if (IO.Directory.Exists(path))
			{
				foreach (var dt in PermissionsSnapshotPathManager.GetSessions(path))
				{
					var pathManager = new PermissionsSnapshotPathManager(path, dt);
					var snap = new Snapshot(dt, pathManager);
					snaps.Add(snap);
				}
			}
			Sort(snaps);
			return new LinkedList<Snapshot>(snaps);
		}

		public void Refresh()
		{
			this._snapshots = Collect(this._path);
		}

		/// <summary>
		/// Returns the snapshot just before the one with a matching session, or null when the match
		/// is first; if no session matches, the last snapshot is returned.
		/// </summary>
		public Snapshot Previous(SessionInfo<Snapshot> snapshot)
		{
			Snapshot previous = default;
			Snapshot result = null;
			foreach (var current in Snapshots)
			{
				previous = current;
				if (previous.Session == snapshot.Session)
				{
					return result;
				}
				result = previous;
			}
			return result;
		}

		/// <summary>
		/// Returns the snapshot just after the matching one, or null when the match is last or
		/// absent.
		/// </summary>
		public Snapshot Next(SessionInfo<Snapshot> snapshot)
		{
			Snapshot previous = default;
			Snapshot result = null;
			foreach (var current in Snapshots)
			{
				previous = current;
				if (result != null)
				{
					return previous;
				}
				if (previous.Session == snapshot.Session)
				{
					result = previous;
				}
			}
			return null;
		}

		/// <summary>
		/// Both bounds are inclusive: from 10:00 to 12:00 keeps sessions at 10:00, 11:00 and 12:00.
		/// The scan runs to the end of the list even past to.
		/// </summary>
		public IList<Snapshot> Range(DateTime from, DateTime to)
		{
			Snapshot current = default;
			List<Snapshot> result = new List<Snapshot>();
			foreach (var snap in Snapshots)
			{
				current = snap;
				if (current.Session < from)
				{
					continue;
				}
				if (current.Session <= to)
				{
					result.Add(current);
				}
			}
			return result;
		}

		public Snapshot Find(DateTime session) => Snapshots.FirstOrDefault(snap => snap.Session == session);

		static private void Sort(List<Snapshot> list) => list.Sort((x, y) => x.Session.CompareTo(y.Session));
	}
}
