using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Security;

using Ellavan.ADA.ActiveDirectory.Services.DataAccess;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using Ellavan.AuditCore;

/// <summary>
/// Loads effective permissions from files into audit nodes, a limited number of rows at a time.
/// </summary>
internal sealed class PermissionsExporter
{
	private bool internalMatchResult;
	private int stepSize;

	/// <summary>
	/// The exporter starts enabled so that the first call reads data. The default page size is 1000
	/// rows.
	/// </summary>
	public PermissionsExporter()
	{
		this.SetMatch(true);
		this.SetPageSize(1000);
	}

	public bool IsEnabled()
	{
		return this.internalMatchResult;
	}

	private void SetMatch(bool value)
	{
		this.internalMatchResult = value;
	}

	public int GetPageSize()
	{
		return this.stepSize;
	}

	public void SetPageSize(int value)
	{
		this.stepSize = value;
	}

	/// <summary>
	/// Loads the next portion of effective permissions into a new node.
	/// </summary>
	/// <param name="directoryPath">folder holding the data files</param>
	/// <param name="effectivePermissionsCount">count of read rows</param>
	/// <param name="cookie">position to read from; updated with the position reached</param>
	/// <returns>the filled node</returns>
	public IACNode ExportPermissions(string directoryPath, out int effectivePermissionsCount, ref EffectivePermissionsCookie cookie)
	{
		// The node is created before any reading, so a call that finds no rows still returns an
		// empty node.
		IACNode rootNode = AuditNodeHelper.CreateNode(Constants.AD_IAC_NODE, Constants.AD_IAC_NODE);

		using (var reader = CreateEffectivePermissionsReader(cookie, directoryPath))
		{
			effectivePermissionsCount = this.ReadDataInIACNode(rootNode, reader);
			// The cookie takes the reader's last-read position field by field, so the next call
			// resumes where this one stopped.
			cookie.SchemaObject = reader.LastReadEffectivePermissionsCookie.SchemaObject;
			cookie.FilePosition = reader.LastReadEffectivePermissionsCookie.FilePosition;
			cookie.DomainName = reader.LastReadEffectivePermissionsCookie.DomainName;
			cookie.ScopeItemId = reader.LastReadEffectivePermissionsCookie.ScopeItemId;

			// A second reader is opened at the updated cookie only to check for remaining data.
			// IsEnabled then reports whether another call has anything to read.
			this.SetMatch(this.HasMoreData(directoryPath, cookie));
		}

		return rootNode;
	}

	private bool HasMoreData(string directoryPath, EffectivePermissionsCookie cookie)
	{
		bool hasMore = false;

		using (var reader = CreateEffectivePermissionsReader(cookie, directoryPath))
		{
			hasMore = !reader.IsEndOfStream;
		}

		return hasMore;
	}

	private IEffectivePermissionsReader CreateEffectivePermissionsReader(EffectivePermissionsCookie cookie, string directoryPath)
	{
		EffectivePermissionsCookie currCookie = cookie;
		string currDirectoryPath = directoryPath;

		var reader = EffectivePermissionsManager.GetEffectivePermissionsReader(currCookie, currDirectoryPath);

		return reader;
	}

	/// <summary>
	/// Reads rows from the reader into the node until the page size is exceeded or the data ends.
	/// </summary>
	/// <param name="caller">node receiving the rows</param>
	/// <param name="reader">source of the rows</param>
	/// <returns>count of read rows</returns>
	private int ReadDataInIACNode(IACNode caller, IEffectivePermissionsReader reader)
	{
		int assignments = 0;

		string[] headerLine = reader.ReadHeader();

		// The loop stops at the end of the stream or once the page limit is passed, whichever
		// comes first.
		while (!reader.IsEndOfStream)
		{
			// The counter is raised before the limit check. The row that trips the limit is
			// counted but not read, so a full page of 1000 returns 1001.
			int nextAssignmentsCounter = assignments + 1;
			assignments = nextAssignmentsCounter;

			if (this.IsUpdateLimitExceeded(nextAssignmentsCounter))
			{
				// performance optimization - don't map too much records at a time
				break;
			}

			AuditNodeHelper.AddTypedAttributes(caller, reader.ReadRow(), reader.GetValuesType(), headerLine);
		}
		return assignments;
	}

	/// <summary>
	/// The comparison is strictly greater, so row number 1000 with a page size of 1000 is still
	/// read.
	/// </summary>
	private bool IsUpdateLimitExceeded(int assignmentsCounter)
	{
		return assignmentsCounter > this.GetPageSize();
	}
}
