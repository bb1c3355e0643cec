/*
 * Contracts for a buffer of named contexts. A writer appends items and can Undo them, and each
 * context name gets a reader that returns items with bookmarks, where Commit records how far
 * reading has got. BufferContextState starts at 1, so a default value of 0 matches no named state.
 */
using System;

namespace Ellavan.Common.Services.IO
{
	public enum BufferContextState
	{
		Open = 1,
		Closed,
		Released
	}

	public interface IBufferContextPathCreator
	{
		string CreatePath(string contextName);
	}

	public interface IRollbackCollectionWriter<T> : ICollectionWriter<T>            
	{
		void Undo();
	}

	public interface IBufferContextInfo 
	{	
		Bookmark Bookmark { get; set; }
		BufferContextState State { get; }
		string Name { get; }
		void Close();
		void Release();
	}

	public interface IBookmarkBasedReader<T>: IDisposable
	{
		BookmarkedItem<T> Read();
		bool EndOfContext { get; }
		void Commit(Bookmark bookmark);
		void Close();
	}

	public interface IBuffer<T>
	{
		IBookmarkBasedReader<T> AcquireContextReader(string contextName);
		IRollbackCollectionWriter<T> AcquireContextWriter();
	}
}
