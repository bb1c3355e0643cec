/*
 * Sends a WebRequest with an optional body and holds the whole response in memory, as an iterator
 * that the AsyncYieldResult base steps through. CreateEnum writes the body through WriteStream,
 * fetches the response, drains the response stream through ReadStream into a MemoryStream, then
 * stores a BufferedWebResponse as Result and calls OnComplete. Each Begin call passes OnAsyncEnd
 * as its callback and yields when WaitRequired returns true.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using Ellavan.Common.SitLib.AsyncUtil;

namespace Ellavan.Common.SitLib.WebUtil
{
	public class WebResponseAsyncResult : AsyncYieldResult<WebResponse>
	{
		private WebRequest _wr;
		private byte[] _body;
		/// <summary>
		/// Chunk sizes in bytes: WriteStream rereads the write size for each chunk, while
		/// ReadStream reads the read size once to allocate its buffer.
		/// </summary>
		private int _wbuff = 8192;
		private int _rbuff = 8192;

		public WebResponseAsyncResult(WebRequest wr, byte[] body, AsyncCallback cb, object state)
			: base(cb, state)
		{
			_wr = wr;
			_body = body;
			Init();
		}

		public int WriteBufferLength { set { _wbuff = value; } get { return _wbuff; } }
		public int ReadBufferLength { set { _rbuff = value; } get { return _rbuff; } }

		protected override IEnumerable<object> CreateEnum()
		{
			Stream writeStr = null;
			WebResponse wresp = null;
			MemoryStream rstr = null;
			try
			{
				// With an empty body the request stream is never opened and only the response is
				// fetched.
				_wr.ContentLength = _body.Length;
				if (_body.Length > 0)
				{
					var ar = _wr.BeginGetRequestStream(OnAsyncEnd, null);
					if (WaitRequired(AsyncAbort, ar))
					{
						yield return null;
					}
					writeStr = _wr.EndGetRequestStream(ar);
					var enm = WriteStream(writeStr, _body).GetEnumerator();
					while (enm.MoveNext())
					{
						yield return null;
					}
					writeStr.Close();
				}
				{
					var ar = _wr.BeginGetResponse(OnAsyncEnd, null);
					if (WaitRequired(AsyncAbort, ar))
					{
						yield return null;
					}
					wresp = _wr.EndGetResponse(ar);
				}
				rstr = new MemoryStream();
				// Reuses writeStr so the finally block also closes the response stream.
				writeStr = wresp.GetResponseStream();
				{
					var enm = ReadStream(writeStr, rstr).GetEnumerator();
					while (enm.MoveNext())
					{
						yield return null;
					}
				}
				Result = new BufferedWebResponse(wresp, rstr.ToArray());
				OnComplete();
				yield return null;
			}
			finally
			{
				if (rstr != null)
				{
					rstr.Close();
				}
				if (wresp != null)
				{
					wresp.Close();
				}
				if (writeStr != null)
				{
					writeStr.Close();
				}
			}
		}

		/// <summary>
		/// Given to WaitRequired as the abort action while waiting on the request or response.
		/// </summary>
		void AsyncAbort(IAsyncResult ar)
		{
			_wr.Abort();
		}

		IEnumerable<object> WriteStream(Stream str, byte[] body)
		{
			var pos = 0;
			var str2 = str;
			while (pos < body.Length)
			{
				// A 20000-byte body with 8192-byte chunks is written as 8192, 8192 and 3616 bytes.
				var size = Math.Min(WriteBufferLength, body.Length - pos);
				var ar = str2.BeginWrite(body, pos, size, OnAsyncEnd, null);
				if (WaitRequired(a => str2.Close(), ar))
				{
					yield return null;
				}
				pos += size;
				str2.EndWrite(ar);
			}
		}

		IEnumerable<object> ReadStream(Stream str, MemoryStream ms)
		{
			var str2 = str;
			var buffer = new byte[ReadBufferLength];
			while (true)
			{
				var ar = str2.BeginRead(buffer, 0, buffer.Length, OnAsyncEnd, null);
				if (WaitRequired(a => str2.Close(), ar))
				{
					yield return null;
				}
				// A read of zero bytes marks the end of the response and ends the loop.
				var size = str2.EndRead(ar);
				if (size > 0)
				{
					ms.Write(buffer, 0, size);
				}
				else
				{
					break;
				}
			}
		}
	}
}
