// Replaces Mirror: Transport (the base of transports, with the active one) and TcpTransport, a TCP
// transport of length-prefixed frames. Sockets are read by background threads; what they receive is
// queued and handed to NetworkServer/NetworkClient on the main thread in Update, so nothing is
// processed while the component is disabled (as during a scene change).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace Mirror
{
    public abstract class Transport : MonoBehaviour
    {
        public static Transport activeTransport;

        public Action OnClientConnected;
        /// <summary>
        /// The data callbacks and the Send methods carry no channel id, unlike Mirror's Transport,
        /// whose data callbacks also pass one and whose sends take one.
        /// </summary>
        public Action<ArraySegment<byte>> OnClientDataReceived;
        public Action OnClientDisconnected;
        public Action<int> OnServerConnected;
        public Action<int, ArraySegment<byte>> OnServerDataReceived;
        public Action<int> OnServerDisconnected;

        public abstract void ClientConnect(string address);
        public abstract void ClientConnect(Uri uri);
        public abstract void ClientSend(ArraySegment<byte> segment);
        public abstract void ClientDisconnect();
        public abstract Uri ServerUri();
        public abstract void ServerStart();
        public abstract void ServerSend(int connectionId, ArraySegment<byte> segment);
        public abstract void ServerDisconnect(int connectionId);
        public abstract void ServerStop();
    }

    public class TcpTransport : Transport
    {
        public int port = 7777;
        const int ConnectTimeoutMs = 5000;
        const int MaxMessageSize = 16 * 1024 * 1024;

        /// <summary>Transports with open sockets, closed by the reset between tests.</summary>
        static readonly HashSet<TcpTransport> _open = new();

        enum Kind { ClientConnected, ClientData, ClientDisconnected, ServerConnected, ServerData, ServerDisconnected }
        readonly ConcurrentQueue<(Kind kind, int connectionId, byte[] data, object session)> _events = new();
        readonly Dictionary<int, TcpClient> _peers = new();
        TcpListener _listener;
        object _serverSession, _clientSession;
        TcpClient _client;
        int _lastConnectionId;

        void Update()
        {
            while (enabled && _events.TryDequeue(out var e))
            {
                try { Dispatch(e.kind, e.connectionId, e.data, e.session); }
                catch (Exception ex) { Debug.LogException(ex, this); }
            }
        }

        void Dispatch(Kind kind, int connectionId, byte[] data, object session)
        {
            if (kind <= Kind.ClientDisconnected)
            {
                if (session != _clientSession) return;
                if (kind == Kind.ClientDisconnected) { _clientSession = null; _client = null; }
                switch (kind)
                {
                    case Kind.ClientConnected: OnClientConnected?.Invoke(); break;
                    case Kind.ClientData: OnClientDataReceived?.Invoke(new ArraySegment<byte>(data)); break;
                    case Kind.ClientDisconnected: OnClientDisconnected?.Invoke(); break;
                }
            }
            else
            {
                if (session != _serverSession) return;
                switch (kind)
                {
                    case Kind.ServerConnected: OnServerConnected?.Invoke(connectionId); break;
                    case Kind.ServerData: OnServerDataReceived?.Invoke(connectionId, new ArraySegment<byte>(data)); break;
                    case Kind.ServerDisconnected: OnServerDisconnected?.Invoke(connectionId); break;
                }
            }
        }

        #region client

        public override void ClientConnect(string address) => Connect(address, port);
        public override void ClientConnect(Uri uri) => Connect(uri.Host, uri.Port > 0 ? uri.Port : port);

        void Connect(string host, int toPort)
        {
            ClientDisconnect();
            var session = new object();
            var tcp = new TcpClient(AddressFamily.InterNetwork) { NoDelay = true };
            _clientSession = session;
            _client = tcp;
            lock (_open) _open.Add(this);
            Background(() =>
            {
                try
                {
                    var ip = IPAddress.TryParse(host, out var parsed) ? parsed
                        : Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
                    if (!tcp.ConnectAsync(ip, toPort).Wait(ConnectTimeoutMs)) throw new TimeoutException();
                    _events.Enqueue((Kind.ClientConnected, 0, null, session));
                    var stream = tcp.GetStream();
                    for (var frame = ReadFrame(stream); frame != null; frame = ReadFrame(stream))
                        _events.Enqueue((Kind.ClientData, 0, frame, session));
                }
                catch (Exception) { }
                tcp.Close();
                _events.Enqueue((Kind.ClientDisconnected, 0, null, session));
            });
        }

        public override void ClientSend(ArraySegment<byte> segment)
        {
            var tcp = _client;
            if (tcp != null && tcp.Connected) WriteFrame(tcp, segment);
        }

        /// <summary>Closes the client socket; what it had queued is dropped and no disconnect is reported.</summary>
        public override void ClientDisconnect()
        {
            _clientSession = null;
            _client?.Close();
            _client = null;
        }

        #endregion

        #region server

        public override Uri ServerUri() => new UriBuilder { Scheme = "tcp4", Host = Dns.GetHostName(), Port = port }.Uri;

        /// <summary>Listens on every IPv4 address at the port.</summary>
        public override void ServerStart()
        {
            ServerStop();
            var listener = new TcpListener(IPAddress.Any, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            try { listener.Start(); }
            catch (SocketException e)
            {
                Debug.LogError($"TcpTransport: can't listen on port {port}: {e.Message}");
                return;
            }
            var session = new object();
            _listener = listener;
            _serverSession = session;
            lock (_open) _open.Add(this);
            Background(() =>
            {
                while (true)
                {
                    TcpClient peer;
                    try { peer = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    peer.NoDelay = true;
                    int id = Interlocked.Increment(ref _lastConnectionId);
                    lock (_peers) _peers[id] = peer;
                    _events.Enqueue((Kind.ServerConnected, id, null, session));
                    Background(() =>
                    {
                        try
                        {
                            var stream = peer.GetStream();
                            for (var frame = ReadFrame(stream); frame != null; frame = ReadFrame(stream))
                                _events.Enqueue((Kind.ServerData, id, frame, session));
                        }
                        catch (Exception) { }
                        peer.Close();
                        lock (_peers) _peers.Remove(id);
                        _events.Enqueue((Kind.ServerDisconnected, id, null, session));
                    });
                }
            });
        }

        TcpClient Peer(int connectionId)
        {
            lock (_peers) return _peers.TryGetValue(connectionId, out var peer) ? peer : null;
        }

        public override void ServerSend(int connectionId, ArraySegment<byte> segment)
        {
            var peer = Peer(connectionId);
            if (peer != null) WriteFrame(peer, segment);
        }

        public override void ServerDisconnect(int connectionId) => Peer(connectionId)?.Close();

        public override void ServerStop()
        {
            _serverSession = null;
            _listener?.Stop();
            _listener = null;
            List<TcpClient> peers;
            lock (_peers) { peers = _peers.Values.ToList(); _peers.Clear(); }
            foreach (var peer in peers) peer.Close();
        }

        #endregion

        public void Shutdown()
        {
            ClientDisconnect();
            ServerStop();
            lock (_open) _open.Remove(this);
        }

        void OnDestroy() => Shutdown();

        internal static void ShutdownAll()
        {
            List<TcpTransport> open;
            lock (_open) open = _open.ToList();
            foreach (var transport in open) transport.Shutdown();
        }

        #region frames

        static void Background(Action work) => new Thread(() => work()) { IsBackground = true }.Start();

        /// <summary>A frame is a 4-byte little-endian length, then [message id][payload].</summary>
        static void WriteFrame(TcpClient tcp, ArraySegment<byte> segment)
        {
            var frame = new byte[4 + segment.Count];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(frame, segment.Count);
            segment.AsSpan().CopyTo(frame.AsSpan(4));
            try
            {
                var stream = tcp.GetStream();
                lock (stream) stream.Write(frame, 0, frame.Length);
            }
            catch (Exception) { tcp.Close(); }
        }

        /// <summary>The next frame's contents, or null when the stream has ended.</summary>
        static byte[] ReadFrame(Stream stream)
        {
            var header = new byte[4];
            if (stream.ReadAtLeast(header, 4, throwOnEndOfStream: false) < 4) return null;
            int size = System.Buffers.Binary.BinaryPrimitives.ReadInt32LittleEndian(header);
            if (size < 0 || size > MaxMessageSize) throw new InvalidDataException($"TcpTransport: invalid frame size {size}");
            var data = new byte[size];
            stream.ReadExactly(data, 0, size);
            return data;
        }

        #endregion
    }
}
