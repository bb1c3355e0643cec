/*
 * Writes a domain's attributes to an already open SQLite connection that the caller owns, all in
 * one ReadCommitted transaction. One command, whose text comes from LocalizedMessages, is reused
 * with a property-name and a value parameter for each execution. The five fixed properties go
 * first, then one execution for each UPN suffix.
 */
using System.Data;
using System.Data.SQLite;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.SitServiceWorkflow.SnapshotUploading
{
	public class DomainInfoUploader
	{
		readonly SQLiteConnection connection;

		public DomainInfoUploader(SQLiteConnection connection)
		{
			this.connection = connection;
		}

		public void Upload(DomainInfo domainInfo)
		{

				// If any execution throws, Commit is skipped and disposing the transaction rolls
				// it back, so no partial set of properties is kept.
				using (var transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted))
				{
					using (var command = connection.CreateCommand())
					{
						command.CommandText = LocalizedMessages.GetLocalizedText10();

						command.Parameters.AddWithValue(SimpleSqlStatementOp.DomainProperty,
							DistinguishedNameProperty.PropertyName);
						command.Parameters.AddWithValue(SimpleSqlStatementOp.DomainValue, domainInfo.DistinguishedName);
						command.ExecuteNonQuery();

						// Parameters are cleared before each reuse; otherwise AddWithValue would
						// add a second pair with the same names.
						command.Parameters.Clear();
						command.Parameters.AddWithValue(SimpleSqlStatementOp.DomainProperty,
							DomainFullyQualifiedNameProperty.PropertyName);
						command.Parameters.AddWithValue(SimpleSqlStatementOp.DomainValue,
							domainInfo.FullyQualifiedDomainName);
						command.ExecuteNonQuery();

						command.Parameters.Clear();
						command.Parameters.AddWithValue(SimpleSqlStatementOp.DomainProperty,
							DomainNetBiosNameProperty.PropertyName);
						command.Parameters.AddWithValue(SimpleSqlStatementOp.DomainValue, domainInfo.NetBiosName);
						command.ExecuteNonQuery();

						command.Parameters.Clear();
						command.Parameters.AddWithValue(SimpleSqlStatementOp.DomainProperty, DomainSidProperty.PropertyName);
						command.Parameters.AddWithValue(SimpleSqlStatementOp.DomainValue, domainInfo.Sid.Value);
						command.ExecuteNonQuery();

						command.Parameters.Clear();
						command.Parameters.AddWithValue(SimpleSqlStatementOp.DomainProperty,
							IsForestRootDomainProperty.PropertyName);
						command.Parameters.AddWithValue(SimpleSqlStatementOp.DomainValue, domainInfo.IsForestRootDomain);
						command.ExecuteNonQuery();

						// An empty suffix list gives exactly five executions. A suffix that
						// appears twice is executed twice.
						foreach (var upnSuffix in domainInfo.UpnSuffixes)
						{
							command.Parameters.Clear();
							command.Parameters.AddWithValue(SimpleSqlStatementOp.DomainProperty,
								DomainUpnSuffixListProperty.PropertyName);
							command.Parameters.AddWithValue(SimpleSqlStatementOp.DomainValue, upnSuffix);
							command.ExecuteNonQuery();
						}
					}
					// Committed only after every property and suffix has executed without error.
					transaction.Commit();
				}
		}
	}
}
