/*
 * Loads a snapshot from a zip archive and turns its CSV entries into Team, User and TeamMembership
 * objects. The public constructor builds the archive path from the session folder and name, checks
 * that the file exists, and keeps a factory that reopens the file. Load then reads three entries
 * in a fixed order: teams, users, then memberships. Bad team or user rows are skipped and
 * reported, but a bad membership row stops the whole load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.Common.Utils.Extensions;
using Ellavan.O365.Teams.Snapshots.AzureAD.Model;
using Ellavan.O365.Teams.Snapshots.Properties;

namespace Ellavan.O365.Teams.Snapshots.AzureAD
{
	public partial class AzureADSnapshotStorage : ISnapshotStorage<AzureAdSnapshot>
	{
		private readonly Session session;
		private readonly IHealthLog healthLog;
		/// <summary>
		/// Called once per Load, and that call disposes the stream, so the factory must return a
		/// new stream every time.
		/// </summary>
		private readonly Func<Stream> streamFactory;

		/// <summary>
		/// The file is checked only here, so a file deleted later shows up as an exception from
		/// Load.
		/// </summary>
		public AzureADSnapshotStorage(Session session, IHealthLog healthLog)
		{
			// The holder keeps only the path, so no file handle stays open between loads.
			PathHolder holder = new PathHolder();
			this.session = session;
			this.healthLog = healthLog;
			holder.SnapshotPath = Path.Combine(session.Folder, session.Name + ResourceStrings.GetString(770229506));
			if (!File.Exists(holder.SnapshotPath))
			{
				throw new TeamsCollectorException(ResourceStrings.GetString(770229513) + session.Name + ResourceStrings.GetString(770229536) + session.Name + ResourceStrings.GetString(770229567), (string)null);
			}
			streamFactory = holder.OpenStream;
		}

		/// <summary>
		/// This constructor skips the existence check, so the caller must supply streams holding a
		/// zip with all three entries.
		/// </summary>
		internal AzureADSnapshotStorage(Session session, Func<Stream> streamFactory, IHealthLog healthLog)
		{
			this.session = session;
			this.streamFactory = streamFactory;
			this.healthLog = healthLog;
		}

		public AzureAdSnapshot Load()
		{
			Logger.Info(ResourceStrings.GetString(770229582) + session.Folder);
			AzureAdSnapshot snapshot = new AzureAdSnapshot(session);
			using (Stream stream = streamFactory())
			using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
			{
				// GetEntry gives null for a missing entry, so a missing entry makes Open throw out
				// of Load.
				using (Stream teamsStream = archive.GetEntry(ResourceStrings.GetString(770229604)).Open())
				using (CsvStreamReader reader = new CsvStreamReader(teamsStream))
				{
					IReadOnlyList<string> header = reader.ReadRow();
					// Columns are found by header name, so the entry may list them in any order.
					Dictionary<string, int> columns = BuildColumnIndex(header);
					IReadOnlyList<string> row = null;
					List<string> corruptedRows = new List<string>();
					while ((row = reader.ReadRow()) != null)
					{
						try
						{
							// A bad Guid, a missing column name or a short row all land in the
							// catch below, and the row is skipped.
							Team team = new Team(Guid.Parse(row[columns[ResourceStrings.GetString(770229620)]]), row[columns[ResourceStrings.GetString(770229383)]], row[columns[ResourceStrings.GetString(770229397)]]);
							team.AddProperties(GetProperties(ResourceStrings.GetString(770229408), header, row));
							snapshot.Teams[team.ObjectId] = team;
						}
						catch (Exception ex)
						{
							Logger.Debug(ResourceStrings.GetString(770229423) + ex.Message);
							// The raw row is kept as one string so it can be logged after the
							// loop.
							corruptedRows.Add(string.Join(ResourceStrings.GetString(770229494), row));
						}
					}
					// Raises one warning event for the whole section, however many rows failed;
					// the rows themselves go only to the debug log.
					if (corruptedRows.Count > 0)
					{
						string message = StringExtensions.AsFormat(Resources.SnapshotIsCorrupted, new object[] { ResourceStrings.GetString(770229408) });
						healthLog.WriteEvent(Events.CommonWarningEvent(message));
						foreach (string corruptedRow in corruptedRows)
						{
							Logger.Debug(corruptedRow);
						}
					}
				}

				using (Stream usersStream = archive.GetEntry(ResourceStrings.GetString(770229502)).Open())
				using (CsvStreamReader reader = new CsvStreamReader(usersStream))
				{
					IReadOnlyList<string> header = reader.ReadRow();
					Dictionary<string, int> columns = BuildColumnIndex(header);
					IReadOnlyList<string> row = null;
					List<string> corruptedRows = new List<string>();
					while ((row = reader.ReadRow()) != null)
					{
						try
						{
							User user = new User(Guid.Parse(row[columns[ResourceStrings.GetString(770229620)]]))
							{
								Name = row[columns[ResourceStrings.GetString(770229383)]],
								UPN = row[columns[ResourceStrings.GetString(770229262)]]
							};
							user.AddProperties(GetProperties(ResourceStrings.GetString(770229286), header, row));
							snapshot.Users[user.ObjectId] = user;
						}
						catch (Exception ex)
						{
							Logger.Debug(ResourceStrings.GetString(770229293) + ex.Message);
							corruptedRows.Add(string.Join(ResourceStrings.GetString(770229494), row));
						}
					}
					if (corruptedRows.Count > 0)
					{
						string message = StringExtensions.AsFormat(Resources.SnapshotIsCorrupted, new object[] { ResourceStrings.GetString(770229286) });
						healthLog.WriteEvent(Events.CommonWarningEvent(message));
						foreach (string corruptedRow in corruptedRows)
						{
							Logger.Debug(corruptedRow);
						}
					}
				}

				using (Stream membershipStream = archive.GetEntry(ResourceStrings.GetString(770229364)).Open())
				using (CsvStreamReader reader = new CsvStreamReader(membershipStream))
				{
					IReadOnlyList<string> header = reader.ReadRow();
					Dictionary<string, int> columns = BuildColumnIndex(header);
					IReadOnlyList<string> row = null;
					// With no try/catch here, any bad membership row aborts Load, and the using
					// blocks still dispose the archive and stream.
					while ((row = reader.ReadRow()) != null)
					{
						TeamMembership membership = new TeamMembership(Guid.Parse(row[columns[ResourceStrings.GetString(770230162)]]), Guid.Parse(row[columns[ResourceStrings.GetString(770230175)]]))
						{
							Role = row[columns[ResourceStrings.GetString(770230184)]]
						};
						// Memberships are appended, so duplicate rows stay as separate entries.
						snapshot.TeamsMembership.Add(membership);
					}
				}
			}
			// Only teams and users are counted in this message.
			Logger.Info(string.Format(ResourceStrings.GetString(770230203), snapshot.Teams.Count, snapshot.Users.Count));
			return snapshot;
		}

		private Dictionary<string, int> BuildColumnIndex(IReadOnlyList<string> header)
		{
			// Lookups ignore case, and a repeated name keeps its last index: for the header [Id,
			// name, Name], "name" maps to 2.
			Dictionary<string, int> columns = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			for (int index = 0; index < header.Count; index++)
			{
				columns[header[index]] = index;
			}
			return columns;
		}

		private sealed partial class PathHolder
		{
			public string SnapshotPath;

			/// <summary>
			/// Opens a new read-only stream on each call, which the caller disposes.
			/// </summary>
			public Stream OpenStream() => File.OpenRead(SnapshotPath);
		}
	}
}
