// Replaces Mirror: Mirror.Discovery, LAN discovery over UDP. A host that advertises answers each
// request on the discovery port with its transport's uri; a client broadcasts requests (to
// 255.255.255.255 and to 127.0.0.1, so a server on this machine answers too) and raises
// OnServerFound on the main thread for each answer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;

namespace Mirror.Discovery
{
    public struct ServerResponse : NetworkMessage
    {
        /// <summary>Where the answer came from.</summary>
        public IPEndPoint EndPoint { get; set; }
        public Uri uri;
        public long serverId;
    }

    [Serializable]
    public class ServerFoundUnityEvent : UnityEvent<ServerResponse> { }

    public class NetworkDiscovery : MonoBehaviour
    {
        const long SecretHandshake = 0x4D6972726F72444C;   // marks this game's packets

        public int serverBroadcastListenPort = 47777;
        public bool enableActiveDiscovery = true;
        public float ActiveDiscoveryInterval = 3f;
        /// <summary>The transport whose uri the server advertises; the active one when not set.</summary>
        public Transport transport;
        public ServerFoundUnityEvent OnServerFound = new();

        public long ServerId { get; private set; }

        static readonly HashSet<NetworkDiscovery> _open = new();
        readonly ConcurrentQueue<ServerResponse> _found = new();
        UdpClient _serverUdp, _clientUdp;

        void Awake() => ServerId = new System.Random().NextInt64();

        void Update()
        {
            while (_found.TryDequeue(out var response)) OnServerFound.Invoke(response);
        }

        void OnDestroy() => StopDiscovery();

        /// <summary>Answers discovery requests until StopDiscovery.</summary>
        public void AdvertiseServer()
        {
            StopDiscovery();
            var uri = (transport != null ? transport : Transport.activeTransport).ServerUri();
            var answer = new NetworkWriter();
            answer.WriteInt64(SecretHandshake);
            answer.WriteInt64(ServerId);
            answer.WriteUri(uri);
            var bytes = answer.ToArray();

            var udp = new UdpClient();
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            try { udp.Client.Bind(new IPEndPoint(IPAddress.Any, serverBroadcastListenPort)); }
            catch (SocketException e)
            {
                Debug.LogError($"NetworkDiscovery: can't listen on port {serverBroadcastListenPort}: {e.Message}");
                udp.Close();
                return;
            }
            _serverUdp = udp;
            lock (_open) _open.Add(this);
            Listen(udp, (data, from) =>
            {
                if (IsRequest(data)) udp.Send(bytes, bytes.Length, from);
            });
        }

        /// <summary>Starts listening for answers; with enableActiveDiscovery, requests are sent every few seconds.</summary>
        public void StartDiscovery()
        {
            StopDiscovery();
            var udp = new UdpClient(0) { EnableBroadcast = true };
            _clientUdp = udp;
            lock (_open) _open.Add(this);
            Listen(udp, (data, from) =>
            {
                if (TryReadResponse(data, from, out var response)) _found.Enqueue(response);
            });
            if (enableActiveDiscovery) InvokeRepeating(nameof(BroadcastDiscoveryRequest), 0f, ActiveDiscoveryInterval);
        }

        public void StopDiscovery()
        {
            _serverUdp?.Close();
            _clientUdp?.Close();
            _serverUdp = _clientUdp = null;
            lock (_open) _open.Remove(this);
            CancelInvoke();
        }

        /// <summary>Sends one request; answers come back to the socket StartDiscovery opened.</summary>
        public void BroadcastDiscoveryRequest()
        {
            if (_clientUdp == null) return;
            var request = new NetworkWriter();
            request.WriteInt64(SecretHandshake);
            var bytes = request.ToArray();
            foreach (var address in new[] { IPAddress.Broadcast, IPAddress.Loopback })
            {
                try { _clientUdp.Send(bytes, bytes.Length, new IPEndPoint(address, serverBroadcastListenPort)); }
                catch (Exception) { }   // no broadcast route (e.g. no network): the loopback request still goes
            }
        }

        static bool IsRequest(byte[] data)
        {
            try { return new NetworkReader(data).ReadInt64() == SecretHandshake; }
            catch (Exception) { return false; }
        }

        /// <summary>The uri's host becomes the sender's address, which a client can reach even when the server's name doesn't resolve.</summary>
        static bool TryReadResponse(byte[] data, IPEndPoint from, out ServerResponse response)
        {
            response = default;
            try
            {
                var reader = new NetworkReader(data);
                if (reader.ReadInt64() != SecretHandshake) return false;
                long serverId = reader.ReadInt64();
                var uri = new UriBuilder(reader.ReadUri()) { Host = from.Address.ToString() }.Uri;
                response = new ServerResponse { EndPoint = from, uri = uri, serverId = serverId };
                return true;
            }
            catch (Exception) { return false; }
        }

        static void Listen(UdpClient udp, Action<byte[], IPEndPoint> received)
        {
            new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        received(udp.Receive(ref from), from);
                    }
                    catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset) { }
                    catch (Exception) { return; }
                }
            }) { IsBackground = true }.Start();
        }

        internal static void ShutdownAll()
        {
            List<NetworkDiscovery> open;
            lock (_open) open = _open.ToList();
            foreach (var discovery in open)
            {
                discovery._serverUdp?.Close();
                discovery._clientUdp?.Close();
                discovery._serverUdp = discovery._clientUdp = null;
            }
            lock (_open) _open.Clear();
        }
    }
}
