/*
 * Holds an already received web response's body in memory so it can be read more than once. The
 * constructor copies the content length, content type and headers from the given response and
 * keeps its own copy of the body bytes. Each call to GetResponseStream and Headers hands out a new
 * object, and the setters throw NotSupportedException.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;

/// <summary>
/// Web response object that can be read multiple times
/// </summary>
internal sealed class BufferedWebResponse : WebResponse
{
    MemoryStream mMemoryStream;
    long mContentLength;
    string mContentType;
    WebHeaderCollection mHeaders = new WebHeaderCollection();

    public BufferedWebResponse(WebResponse response, byte[] bytes)
    {
        mContentLength = response.ContentLength;
        mContentType = response.ContentType;
        mHeaders.Add(response.Headers);
        // LINQ ToArray copies the array, so later changes to the caller's array do not alter the
        // stored body.
        mMemoryStream = new MemoryStream(bytes.ToArray());
    }

    public override long ContentLength
    {
        get { return this.mContentLength; }
        set { throw new NotSupportedException(); }
    }

    public override string ContentType
    {
        get { return this.mContentType; }
        set { throw new NotSupportedException(); }
    }

    public override WebHeaderCollection Headers
    {
        get
        {
            // A new collection on every call means a caller that edits the returned headers leaves
            // the stored ones unchanged.
            var result = new WebHeaderCollection();
            result.Add(this.mHeaders);
            return result;
        }
    }

    public override void Close()
    {
        this.mMemoryStream.Close();
    }

    public override Stream GetResponseStream()
    {
        // A fresh stream at position 0 on every call lets the body be read repeatedly, and
        // disposing one returned stream does not affect the next.
        return new MemoryStream(this.mMemoryStream.ToArray());
    }
}
