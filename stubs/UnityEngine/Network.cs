// Stand-in for the Unity engine's legacy networking (Network, NetworkView and RPCs, MasterServer,
// the connection tester) over loopback TCP. The UNITY_HOSTS setting maps the addresses the code
// names to this machine; nothing but loopback is ever dialled.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading;

namespace UnityEngine
{
    public enum NetworkPeerType { Disconnected, Server, Client, Connecting }
    public enum RPCMode { Server, Others, OthersBuffered, All, AllBuffered }
    public enum NetworkDisconnection { LostConnection, Disconnected }
    public enum NetworkConnectionError { NoError, ConnectionFailed, TooManyConnectedPlayers, InvalidPassword, NATPunchthroughFailed, CreateSocketOrThreadFailure }
    public enum MasterServerEvent { RegistrationFailedGameName, RegistrationFailedGameType, RegistrationFailedNoServer, RegistrationSucceeded, HostListReceived }
    public enum ConnectionTesterStatus
    {
        Error, Undetermined, PrivateIPNoNATPunchthrough, PrivateIPHasNATPunchThrough, PublicIPIsConnectable,
        PublicIPPortBlocked, PublicIPNoServerStarted, LimitedNATPunchthroughPortRestricted,
        LimitedNATPunchthroughSymmetric, NATpunchthroughFullCone, NATpunchthroughAddressRestrictedCone
    }

    public struct NetworkPlayer
    {
        internal int id;
        public override string ToString() { return id.ToString(); }
    }

    public class HostData
    {
        public string gameType, gameName, comment, guid;
        public string[] ip;
        public int port, connectedPlayers, playerLimit;
        public bool useNat;
    }

    /// <summary>The UNITY_HOSTS setting: "name=127.0.0.1:port,..."; an unmapped name goes to
    /// 127.0.0.1 on its own port.</summary>
    public static class Hosts
    {
        public static IPEndPoint Resolve(string host, int port)
        {
            foreach (string entry in (Environment.GetEnvironmentVariable("UNITY_HOSTS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = entry.Split('=');
                if (kv[0].Trim() == host) port = int.Parse(kv[1].Substring(kv[1].LastIndexOf(':') + 1));
            }
            return new IPEndPoint(IPAddress.Loopback, port);
        }
    }

    /// <summary>One line-based TCP connection to the other peer.</summary>
    class Link : IDisposable
    {
        public TcpClient tcp;
        public StreamReader reader;
        public StreamWriter writer;
        public NetworkPlayer player;
        public volatile bool closedHere;

        public Link(TcpClient tcp)
        {
            this.tcp = tcp;
            var s = tcp.GetStream();
            reader = new StreamReader(s);
            writer = new StreamWriter(s) { AutoFlush = true };
        }

        public void Dispose() { tcp.Close(); }

        public void Send(string line) { try { lock (writer) writer.WriteLine(line); } catch (Exception) { } }

        public void Close()
        {
            closedHere = true;
            Send("BYE");
            tcp.Close();
        }

        /// <summary>Reads lines on a thread of its own and hands each to the main loop.</summary>
        public void Listen(Action<string> onLine, Action<NetworkDisconnection> onClosed)
        {
            new Thread(() =>
            {
                var how = NetworkDisconnection.LostConnection;
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line == "BYE") { how = NetworkDisconnection.Disconnected; break; }
                        string l = line;
                        Network.inbox.Enqueue(() => onLine(l));
                    }
                }
                catch (Exception) { }
                if (!closedHere) Network.inbox.Enqueue(() => { if (!closedHere) onClosed(how); });
            }) { IsBackground = true }.Start();
        }
    }

    public static class Network
    {
        internal static readonly ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();
        static readonly List<Link> links = new List<Link>();
        static TcpListener listener;
        static int nextPlayer, natTests;
        internal static int maxConnections;
        internal static int listenPort;

        public static string incomingPassword = string.Empty;
        public static string natFacilitatorIP;
        public static int natFacilitatorPort;
        public static NetworkPeerType peerType { get; private set; }
        public static bool isServer { get { return peerType == NetworkPeerType.Server; } }
        public static bool isClient { get { return peerType == NetworkPeerType.Client; } }
        internal static int connections { get { return links.Count; } }

        internal static void Poll()
        {
            while (inbox.TryDequeue(out var a)) a();
        }

        /// <summary>
        /// Both do less than Unity: InitializeSecurity does nothing here, where Unity sets up
        /// encrypted traffic, and HavePublicAddress is always true, where Unity reports whether the
        /// machine has a public address.
        /// </summary>
        public static void InitializeSecurity() { }
        public static bool HavePublicAddress() { return true; }

        /// <summary>Undetermined first, then the status named by the UNITY_NAT_STATUS setting.</summary>
        public static ConnectionTesterStatus TestConnectionNAT()
        {
            if (natTests++ == 0) return ConnectionTesterStatus.Undetermined;
            string s = Environment.GetEnvironmentVariable("UNITY_NAT_STATUS");
            return string.IsNullOrEmpty(s) ? ConnectionTesterStatus.PublicIPIsConnectable : Enum.Parse<ConnectionTesterStatus>(s);
        }

        public static NetworkConnectionError InitializeServer(int connections, int port, bool useNat)
        {
            try
            {
                // The useNat argument is ignored and only loopback is listened on, whereas Unity's
                // server accepts on the machine's network interfaces and can take NAT punchthrough
                // connections.
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
            }
            catch (SocketException e)
            {
                Debug.Log("InitializeServer failed: " + e.Message);
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            listenPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            maxConnections = connections;
            peerType = NetworkPeerType.Server;
            var l = listener;
            new Thread(() => Accept(l)) { IsBackground = true }.Start();
            inbox.Enqueue(() => Engine.Broadcast("OnServerInitialized"));
            return NetworkConnectionError.NoError;
        }

        static void Accept(TcpListener l)
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = l.AcceptTcpClient(); } catch (Exception) { return; }
                var link = new Link(tcp);
                string hello;
                try { hello = link.reader.ReadLine(); } catch (Exception) { continue; }
                inbox.Enqueue(() => Admit(link, hello));
            }
        }

        static void Admit(Link link, string hello)
        {
            string password = hello != null && hello.StartsWith("HELLO\t") ? hello.Substring(6) : null;
            if (!isServer || password != incomingPassword)
            {
                link.Send("DENY\t" + NetworkConnectionError.InvalidPassword);
                link.tcp.Close();
            }
            else if (links.Count >= maxConnections)
            {
                link.Send("DENY\t" + NetworkConnectionError.TooManyConnectedPlayers);
                link.tcp.Close();
            }
            else
            {
                link.player = new NetworkPlayer { id = ++nextPlayer };
                links.Add(link);
                link.Send("OK");
                link.Listen(NetworkView.Receive, how =>
                {
                    links.Remove(link);
                    MasterServer.Update();
                    Engine.Broadcast("OnPlayerDisconnected", link.player);
                });
                MasterServer.Update();
                Engine.Broadcast("OnPlayerConnected", link.player);
            }
        }

        public static NetworkConnectionError Connect(HostData hd, string password)
        {
            return Connect(hd.ip[0], hd.port, password);
        }

        /// <summary>By guid: the host of that guid in the last host list.</summary>
        public static NetworkConnectionError Connect(string guid, string password)
        {
            HostData hd = MasterServer.PollHostList().FirstOrDefault(h => h.guid == guid);
            if (hd == null)
            {
                inbox.Enqueue(() => Engine.Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed));
                return NetworkConnectionError.ConnectionFailed;
            }
            return Connect(hd, password);
        }

        static NetworkConnectionError Connect(string ip, int port, string password)
        {
            peerType = NetworkPeerType.Connecting;
            IPEndPoint end = Hosts.Resolve(ip, port);
            new Thread(() =>
            {
                NetworkConnectionError error;
                try
                {
                    var link = new Link(new TcpClient(end.Address.ToString(), end.Port));
                    link.Send("HELLO\t" + password);
                    string answer = link.reader.ReadLine();
                    if (answer == "OK")
                    {
                        inbox.Enqueue(() =>
                        {
                            peerType = NetworkPeerType.Client;
                            links.Add(link);
                            link.Listen(NetworkView.Receive, how =>
                            {
                                links.Remove(link);
                                peerType = NetworkPeerType.Disconnected;
                                Engine.Broadcast("OnDisconnectedFromServer", how);
                            });
                            Engine.Broadcast("OnConnectedToServer");
                        });
                        return;
                    }
                    link.tcp.Close();
                    error = answer != null && answer.StartsWith("DENY\t") ? Enum.Parse<NetworkConnectionError>(answer.Substring(5)) : NetworkConnectionError.ConnectionFailed;
                }
                catch (Exception) { error = NetworkConnectionError.ConnectionFailed; }
                inbox.Enqueue(() =>
                {
                    peerType = NetworkPeerType.Disconnected;
                    Engine.Broadcast("OnFailedToConnect", error);
                });
            }) { IsBackground = true }.Start();
            return NetworkConnectionError.NoError;
        }

        public static void Disconnect()
        {
            // Links closed here mark themselves closedHere, so no disconnect message reaches this
            // peer, whereas Unity sends OnDisconnectedFromServer on the disconnecting side as
            // well.
            foreach (var link in links.ToList()) link.Close();
            links.Clear();
            listener?.Stop();
            listener = null;
            peerType = NetworkPeerType.Disconnected;
        }

        internal static void SendToOthers(string line)
        {
            foreach (var link in links) link.Send(line);
        }

        /// <summary>
        /// Empty here: Unity removes the player's or group's buffered RPCs and destroys the
        /// player's network-instantiated objects.
        /// </summary>
        public static void RemoveRPCs(NetworkPlayer p) { }
        public static void RemoveRPCsInGroup(int group) { }
        public static void DestroyPlayerObjects(NetworkPlayer p) { }
    }

    /// <summary>Views match across peers by the order in which the scene created them.</summary>
    public class NetworkView : Behaviour
    {
        static int nextId;
        static readonly Dictionary<int, NetworkView> views = new Dictionary<int, NetworkView>();
        readonly int viewID;

        public NetworkView()
        {
            viewID = nextId++;
            views[viewID] = this;
        }

        internal static void ResetIds()
        {
            nextId = 0;
            views.Clear();
        }

        /// <summary>All: send and run here; Others: send; Server: run here on the server, else send.</summary>
        public void RPC(string name, RPCMode mode, params object[] args)
        {
            // Buffered modes act like their unbuffered ones, so a player who connects later gets
            // no earlier calls, unlike Unity, which replays buffered RPCs to new players; and a
            // client's Others call reaches only the server, which passes it on to no other client,
            // unlike Unity's relay.
            bool runHere = mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && Network.isServer);
            bool send = !(mode == RPCMode.Server && Network.isServer);
            if (send) Network.SendToOthers(JsonSerializer.Serialize(new object[] { viewID, name, args }));
            if (runHere) Run(name, args);
        }

        internal static void Receive(string line)
        {
            var msg = JsonSerializer.Deserialize<JsonElement[]>(line);
            if (views.TryGetValue(msg[0].GetInt32(), out var view) && !view.destroyed)
                view.Run(msg[1].GetString(), msg[2].EnumerateArray().Select(e => e.ValueKind == JsonValueKind.Number ? (object)e.GetInt32() : e.GetString()).ToArray());
        }

        /// <summary>Runs every [RPC] method of that name on this view's object.</summary>
        void Run(string name, object[] args)
        {
            foreach (var c in gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                var m = Engine.FindMethod(c.GetType(), name);
                if (m != null && m.GetCustomAttribute<RPC>() != null) Engine.Invoke(c, m, args);
            }
        }
    }

    /// <summary>Talks to the master server stand-in. A list is one request a connection (a line a
    /// host); a registered host keeps its connection open, and the master drops the host when it
    /// closes.</summary>
    public static class MasterServer
    {
        public static string ipAddress;
        public static int port;
        static HostData[] hosts = new HostData[0];
        static string[] registration;
        static Link registered;

        public static void ClearHostList() { hosts = new HostData[0]; }
        public static HostData[] PollHostList() { return hosts; }

        static Link Open()
        {
            IPEndPoint end = Hosts.Resolve(ipAddress, port);
            return new Link(new TcpClient(end.Address.ToString(), end.Port));
        }

        static void Failed()
        {
            Network.inbox.Enqueue(() => Engine.Broadcast("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed));
        }

        public static void RequestHostList(string gameType)
        {
            string[] lines;
            try
            {
                // The connection and the read of the whole list run on the calling thread, so this
                // call blocks until the master answers, unlike Unity's asynchronous request; only
                // the result is delivered through the next frame.
                using (var link = Open())
                {
                    link.Send("LIST\t" + gameType);
                    lines = link.reader.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch (Exception) { Failed(); return; }
            Network.inbox.Enqueue(() =>
            {
                hosts = lines.Select(l => l.Split('\t')).Select(f => new HostData
                {
                    guid = f[0], gameType = gameType, gameName = f[1], comment = f[2], ip = new[] { f[3] },
                    port = int.Parse(f[4]), connectedPlayers = int.Parse(f[5]), playerLimit = int.Parse(f[6]), useNat = f[7] == "True"
                }).ToArray();
                Engine.Broadcast("OnMasterServerEvent", MasterServerEvent.HostListReceived);
            });
        }

        /// <summary>The host counts as one player, so a waiting game shows 1 and a full one 2.</summary>
        public static void RegisterHost(string gameType, string gameName, string comment)
        {
            registration = new[] { Guid.NewGuid().ToString("N"), gameType, gameName, comment };
            Update();
        }

        internal static void Update()
        {
            if (registration == null || !Network.isServer) return;
            try
            {
                if (registered == null) registered = Open();
                registered.Send(string.Join("\t", "REGISTER", registration[0], registration[1], registration[2], registration[3],
                    Network.listenPort, Network.connections + 1, Network.maxConnections + 1, !Network.HavePublicAddress()));
                if (registered.reader.ReadLine() != "OK") throw new IOException();
            }
            catch (Exception) { registered = null; Failed(); return; }
            Network.inbox.Enqueue(() => Engine.Broadcast("OnMasterServerEvent", MasterServerEvent.RegistrationSucceeded));
        }

        public static void UnregisterHost()
        {
            registered?.tcp.Close();
            registered = null;
            registration = null;
        }
    }
}
