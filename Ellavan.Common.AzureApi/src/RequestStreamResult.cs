using System;
using System.IO;
using System.Net;

namespace Ellavan.Common.AzureApi
{
	/// <summary>
	/// Defines successful request.
	/// </summary>
	public class RequestStreamResult : IDisposable
	{
		/// <summary>
		/// Defines need or not to dispose <seealso cref="Stream"/> instance inside of <seealso cref="RequestStreamResult"/>.
		/// </summary>
		private readonly bool disposeStream;

		/// <summary>
		/// Initializes an instance of <see cref="RequestStreamResult"/> class.
		/// </summary>
		public RequestStreamResult(WebRequest createdRequest, Stream stream, bool disposeStream = false)
		{
			this.CreatedRequest = createdRequest;
			this.Stream = stream;

			this.disposeStream = disposeStream;
		}

		#region Properties

		/// <summary>
		/// Gets or sets <see cref="Stream"/> instance;
		/// </summary>
		public Stream Stream { get; private set; }

		public WebRequest CreatedRequest { get; private set; }

		#endregion

		#region IDisposable Members
		/// <summary>
		/// Performs sytem resources for disposing.
		/// </summary>
		public void Dispose()
		{
			// The stream is disposed only when the flag was set at construction. CreatedRequest is
			// never disposed here.
			if (this.disposeStream)
			{
				// A null stream is allowed and skipped.
				if (this.Stream != null)
					this.Stream.Dispose();
			}
		}
		#endregion
	}


}
