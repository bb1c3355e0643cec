/*
 * Abstracts an asynchronous TCP client: start a connection with one of the BeginConnect overloads,
 * complete it with EndConnect using the returned IAsyncResult, then use GetStream and Close.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace SCMLib.AsyncTcpClient
{
	public interface IAsyncTcpClient
	{
		IAsyncResult BeginConnect(IPAddress ipAddress, Int32 port, AsyncCallback asyncCallback, object state);
		IAsyncResult BeginConnect(IPAddress[] ipAddresses, Int32 port, AsyncCallback asyncCallback, object state);
		IAsyncResult BeginConnect(String host, Int32 port, AsyncCallback asyncCallback, object state);
		void EndConnect(IAsyncResult asyncResult);
		NetworkStream GetStream();
		void Close();
	}
}
