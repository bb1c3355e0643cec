// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.AuditCore.Services;

namespace Ellavan.AuditCore
{
    /// <summary>A service's request handler, and the client's view of a service opened by name.</summary>
    public interface IRequestProcessor : IDisposable
    {
        IACNode ProcessRequest(IACNode request);
    }

    public static class CServiceManager
    {
        /// <summary>
        /// Serves the processor under the name to every program on the machine, over TCP on
        /// 127.0.0.1; the port stands in the data folder (services\NAME.port). Dispose stops it.
        /// </summary>
        public static IDisposable RegisterACService(IRequestProcessor processor, string name)
        {
            return new ServiceHost(processor ?? throw new ArgumentNullException(nameof(processor)), name);
        }
    }

    public static class CServiceClient
    {
        /// <summary>Connects to the service registered under the name; throws when none is.</summary>
        public static IRequestProcessor OpenACService(string name)
        {
            return new ServiceConnection(name);
        }
    }
}

namespace Ellavan.AuditCore.Services
{
    /// <summary>
    /// The broker's wire: a request is a 4-byte length and the node in the binary node format; a
    /// reply is a status byte (0 node, 1 error text), a 4-byte length (-1: no node) and the bytes.
    /// </summary>
    internal static class BrokerWire
    {
        internal static string PortFile(string name)
        {
            var safe = new StringBuilder();
            foreach (char c in name ?? throw new ArgumentNullException(nameof(name)))
                safe.Append(char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == '_' ? c : '_');
            var folder = System.IO.Path.Combine(AuditCoreData.Folder, "services");
            Directory.CreateDirectory(folder);
            return System.IO.Path.Combine(folder, safe + ".port");
        }

        internal static void Write(Stream stream, byte status, byte[] data)
        {
            var frame = new byte[5 + (data?.Length ?? 0)];
            frame[0] = status;
            BitConverter.GetBytes(data?.Length ?? -1).CopyTo(frame, 1);
            data?.CopyTo(frame, 5);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>Null at the end of the stream.</summary>
        internal static byte[] Read(Stream stream, out byte status, out bool isNull)
        {
            var header = ReadExactly(stream, 5);
            status = 0;
            isNull = false;
            if (header == null)
                return null;
            status = header[0];
            int length = BitConverter.ToInt32(header, 1);
            isNull = length < 0;
            return isNull ? new byte[0] : ReadExactly(stream, length);
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    return null;
                read += n;
            }
            return buffer;
        }
    }

    internal sealed class ServiceHost : IDisposable
    {
        readonly IRequestProcessor processor;
        readonly TcpListener listener;
        readonly string portFile;
        readonly string port;
        volatile bool stopped;

        internal ServiceHost(IRequestProcessor processor, string name)
        {
            this.processor = processor;
            portFile = BrokerWire.PortFile(name);
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            File.WriteAllText(portFile, port);
            new Thread(Accept) { IsBackground = true, Name = "AuditCore service " + name }.Start();
        }

        void Accept()
        {
            while (!stopped)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception) when (stopped)
                {
                    return;
                }
                catch (SocketException ex)
                {
                    Trace.TraceError("AuditCore service accept failed: " + ex);
                    continue;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (!stopped)
                    {
                        var request = BrokerWire.Read(stream, out _, out _);
                        if (request == null)
                            return;
                        byte status = 0;
                        byte[] reply;
                        try
                        {
                            var response = processor.ProcessRequest(NodeCodec.FromBytes(request));
                            reply = response == null ? null : NodeCodec.ToBytes(response);
                        }
                        catch (Exception ex)
                        {
                            status = 1;
                            reply = Encoding.UTF8.GetBytes(ex.GetType().FullName + ": " + ex.Message);
                        }
                        BrokerWire.Write(stream, status, reply);
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        public void Dispose()
        {
            if (stopped)
                return;
            stopped = true;
            listener.Stop();
            try
            {
                if (File.Exists(portFile) && File.ReadAllText(portFile).Trim() == port)
                    File.Delete(portFile);
            }
            catch (IOException)
            {
                // Another registration has taken the name meanwhile.
            }
        }
    }

    internal sealed class ServiceConnection : IRequestProcessor
    {
        readonly string name;
        readonly TcpClient client;
        readonly NetworkStream stream;

        internal ServiceConnection(string name)
        {
            this.name = name;
            var portFile = BrokerWire.PortFile(name);
            if (!File.Exists(portFile) || !int.TryParse(File.ReadAllText(portFile).Trim(), out int port))
                throw new InvalidOperationException("No service is registered under the name '" + name + "'.");
            client = new TcpClient();
            client.Connect(IPAddress.Loopback, port);
            stream = client.GetStream();
        }

        public IACNode ProcessRequest(IACNode request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            lock (stream)
            {
                BrokerWire.Write(stream, 0, NodeCodec.ToBytes(request));
                var reply = BrokerWire.Read(stream, out byte status, out bool isNull);
                if (reply == null)
                    throw new IOException("The service '" + name + "' closed the connection.");
                if (status != 0)
                    throw new InvalidOperationException("The service '" + name + "' failed: " + Encoding.UTF8.GetString(reply));
                return isNull ? null : NodeCodec.FromBytes(reply);
            }
        }

        public void Dispose()
        {
            stream.Dispose();
            client.Close();
        }
    }
}
