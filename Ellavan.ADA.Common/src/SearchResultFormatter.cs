/*
 * Delegate turning a directory SearchResult into a string.
 */
using System.DirectoryServices;

internal delegate string SearchResultFormatter(SearchResult searchResult);
