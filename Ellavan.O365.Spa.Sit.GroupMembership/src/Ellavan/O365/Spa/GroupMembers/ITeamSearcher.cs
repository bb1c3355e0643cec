/*
 * Contracts for searching teams in batches. A searcher takes many queries at once, each naming a
 * site collection and a timestamp. Results come back one TeamInfo at a time through each query's
 * OnSearchResult.
 */
using System;
using System.Collections.Generic;
using Ellavan.Utils;

namespace Ellavan.O365.Spa.GroupMembers
{
	public interface ITeamQuery
	{
		DateTime TimeStamp { get; }
		string SiteCollectionUrl { get; }
		string SiteCollectionId { get; }
		void OnSearchResult(TeamInfo ti);
	}

	/// <summary>
	/// Both pairs are nullable, so a handler must accept null for either side.
	/// </summary>
	public delegate void TeamChangedEventHandler(object sender, KeyValuePair<string, TeamInfo>? first, KeyValuePair<string, TeamInfo>? second);

	/// <summary>
	/// Uses the Begin/End async pattern; EndSearch completes BeginSearch.
	/// </summary>
	public interface ITeamSearcher
	{
		IAsyncResult BeginSearch(IEnumerable<ITeamQuery> docList, AsyncCallback cb, Object state);
		void EndSearch(IAsyncResult iar);
		void Abort(IAsyncResult iar);
	}
}
