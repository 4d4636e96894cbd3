// Stand-in for Microsoft XNA Framework 3.1 networking: a System Link session over TCP on this
// machine. The host listens; clients find and join it. Settings (environment variables):
// SYSTEMLINK_ADDRESS (default localhost), SYSTEMLINK_PORT (default 3074) and GAMERTAG, the
// signed-in player's gamertag (default: the user's name). Events and packets are handed to the
// game only inside Update(), in the order they came.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Only two session types here; XNA also has PlayerMatch and Ranked, which go through Xbox
    /// LIVE.
    /// </summary>
    public enum NetworkSessionType
    {
        Local,
        SystemLink
    }

    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
        InOrder = 2,
        ReliableInOrder = 3
    }

    public enum NetworkSessionEndReason
    {
        ClientSignedOut,
        HostEndedSession,
        RemovedByHost,
        Disconnected
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        private NetworkGamer _gamer;

        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            _gamer = gamer;
        }

        public NetworkGamer Gamer
        {
            get { return _gamer; }
        }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        private NetworkGamer _gamer;

        public GamerLeftEventArgs(NetworkGamer gamer)
        {
            _gamer = gamer;
        }

        public NetworkGamer Gamer
        {
            get { return _gamer; }
        }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        private NetworkSessionEndReason _endReason;

        public NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            _endReason = endReason;
        }

        public NetworkSessionEndReason EndReason
        {
            get { return _endReason; }
        }
    }

    public class NetworkSessionJoinException : Exception
    {
        public NetworkSessionJoinException(string message) : base(message)
        {
        }
    }

    public class NetworkGamer
    {
        private byte _id;
        private string _gamertag;
        private bool _isHost;
        private object _tag;

        internal NetworkGamer(byte id, string gamertag)
        {
            _id = id;
            _gamertag = gamertag;
            _isHost = id == 0;
        }

        public byte Id
        {
            get { return _id; }
        }

        public string Gamertag
        {
            get { return _gamertag; }
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public bool IsHost
        {
            get { return _isHost; }
        }

        public virtual bool IsLocal
        {
            get { return false; }
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        private NetworkSession _session;
        private Queue<KeyValuePair<NetworkGamer, byte[]>> _inbox = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, byte id, string gamertag) : base(id, gamertag)
        {
            _session = session;
        }

        public override bool IsLocal
        {
            get { return true; }
        }

        public bool IsDataAvailable
        {
            get { return _inbox.Count > 0; }
        }

        internal void Deliver(NetworkGamer sender, byte[] data)
        {
            _inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(sender, data));
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkGamer, byte[]> packet = _inbox.Dequeue();
            data.Load(packet.Value);
            sender = packet.Key;
            return packet.Value.Length;
        }

        /// <summary>
        /// Sends to every gamer in the session, this one included.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            // The options argument is ignored in both overloads: every packet goes through a local
            // queue or over TCP, so it always arrives, and in order. In XNA, None lets a packet be
            // lost or arrive out of order.
            _session.Send(this, data.TakeBytes(), null);
        }

        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            _session.Send(this, data.TakeBytes(), recipient);
        }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream())
        {
        }

        public void Write(Vector3 value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
        }

        /// <summary>
        /// Returns what was written and empties the writer.
        /// </summary>
        internal byte[] TakeBytes()
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] bytes = stream.ToArray();
            stream.SetLength(0);
            return bytes;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream())
        {
        }

        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        public int Position
        {
            get { return (int)BaseStream.Position; }
        }

        public Vector3 ReadVector3()
        {
            float x = ReadSingle();
            float y = ReadSingle();
            return new Vector3(x, y, ReadSingle());
        }

        internal void Load(byte[] packet)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(packet, 0, packet.Length);
            stream.Position = 0;
        }
    }

    public class AvailableNetworkSession
    {
        private IPEndPoint _endPoint;

        internal AvailableNetworkSession(IPEndPoint endPoint)
        {
            _endPoint = endPoint;
        }

        internal IPEndPoint EndPoint
        {
            get { return _endPoint; }
        }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions) : base(sessions)
        {
        }
    }

    public class NetworkSession : IDisposable
    {
        // Message kinds on the wire.
        private const byte JoinMessage = 1;
        private const byte WelcomeMessage = 2;
        private const byte RefusedMessage = 3;
        private const byte JoinedMessage = 4;
        private const byte LeftMessage = 5;
        private const byte DataMessage = 6;
        private const byte ToAll = 255;

        private bool _isHost;
        private int _maxGamers;
        private bool _disposed;
        private byte _nextId = 1;
        private object _lock = new object();
        private List<Action> _pending = new List<Action>();
        private List<NetworkGamer> _allGamers = new List<NetworkGamer>();
        private List<LocalNetworkGamer> _localGamers = new List<LocalNetworkGamer>();
        private LocalNetworkGamer _local;
        private NetworkGamer _host;
        private TcpListener _listener;
        private List<Connection> _clients = new List<Connection>();
        private Connection _hostConnection;
        private Dictionary<byte, NetworkGamer> _known = new Dictionary<byte, NetworkGamer>();

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        private NetworkSession(bool isHost, int maxGamers)
        {
            _isHost = isHost;
            _maxGamers = maxGamers;
        }

        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
        {
            // This stub ignores sessionType and maxLocalGamers, so even a Local session listens on
            // TCP. In XNA a Local session involves no network and holds only gamers on the same
            // machine.
            NetworkSession session = new NetworkSession(true, maxGamers);
            session._local = new LocalNetworkGamer(session, 0, Gamertag());
            session._host = session._local;
            session.Enqueue(() => session.AddGamer(session._local));
            session._listener = new TcpListener(EndPoint());
            session._listener.Start();
            StartThread(session.AcceptClients);
            return session;
        }

        /// <summary>
        /// Looks for a host at the configured address and port.
        /// </summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers)
        {
            // Both arguments are ignored, and only the one configured endpoint is tried.
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            IPEndPoint endPoint = EndPoint();
            using (TcpClient probe = new TcpClient(endPoint.AddressFamily))
            {
                try
                {
                    if (probe.ConnectAsync(endPoint.Address, endPoint.Port).Wait(2000))
                        found.Add(new AvailableNetworkSession(endPoint));
                }
                catch (AggregateException)
                {
                }
            }
            return new AvailableNetworkSessionCollection(found);
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            TcpClient client = new TcpClient(availableSession.EndPoint.AddressFamily);
            client.Connect(availableSession.EndPoint);
            Connection connection = new Connection(client);
            connection.Send(JoinMessage, w => w.Write(Gamertag()));
            if (connection.Reader.ReadByte() != WelcomeMessage)
            {
                client.Close();
                throw new NetworkSessionJoinException("The session is full.");
            }
            NetworkSession session = new NetworkSession(false, 0);
            session._hostConnection = connection;
            byte localId = connection.Reader.ReadByte();
            int count = connection.Reader.ReadByte();
            for (int i = 0; i < count; i++)
            {
                byte id = connection.Reader.ReadByte();
                string gamertag = connection.Reader.ReadString();
                NetworkGamer gamer = id == localId ? new LocalNetworkGamer(session, id, gamertag) : new NetworkGamer(id, gamertag);
                if (id == localId)
                    session._local = (LocalNetworkGamer)gamer;
                if (gamer.IsHost)
                    session._host = gamer;
                session._known[id] = gamer;
                session.Enqueue(() => session.AddGamer(gamer));
            }
            StartThread(session.ReadFromHost);
            return session;
        }

        public bool IsHost
        {
            get { return _isHost; }
        }

        public NetworkGamer Host
        {
            get { return _host; }
        }

        public ReadOnlyCollection<NetworkGamer> AllGamers
        {
            get { return _allGamers.AsReadOnly(); }
        }

        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers
        {
            get { return _localGamers.AsReadOnly(); }
        }

        public NetworkGamer FindGamerById(byte gamerId)
        {
            return _allGamers.Find(g => g.Id == gamerId);
        }

        /// <summary>
        /// Raises the events and hands on the packets that came since the last call, in order.
        /// </summary>
        public void Update()
        {
            List<Action> pending;
            lock (_lock)
            {
                pending = _pending;
                _pending = new List<Action>();
            }
            foreach (Action action in pending)
            {
                if (_disposed)
                    return;
                action();
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                if (_listener != null)
                    _listener.Stop();
                foreach (Connection client in _clients)
                    client.Close();
                _clients.Clear();
                if (_hostConnection != null)
                    _hostConnection.Close();
            }
        }

        private static string Gamertag()
        {
            string gamertag = Environment.GetEnvironmentVariable("GAMERTAG");
            return string.IsNullOrEmpty(gamertag) ? Environment.UserName : gamertag;
        }

        private static IPEndPoint EndPoint()
        {
            string address = Environment.GetEnvironmentVariable("SYSTEMLINK_ADDRESS");
            string port = Environment.GetEnvironmentVariable("SYSTEMLINK_PORT");
            IPAddress[] addresses = Dns.GetHostAddresses(string.IsNullOrEmpty(address) ? "localhost" : address);
            IPAddress chosen = Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
            return new IPEndPoint(chosen, string.IsNullOrEmpty(port) ? 3074 : int.Parse(port));
        }

        private static void StartThread(ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Enqueue(Action action)
        {
            lock (_lock)
                _pending.Add(action);
        }

        private void AddGamer(NetworkGamer gamer)
        {
            _allGamers.Add(gamer);
            _allGamers.Sort((a, b) => a.Id.CompareTo(b.Id));
            if (gamer.IsLocal)
                _localGamers.Add((LocalNetworkGamer)gamer);
            if (GamerJoined != null)
                GamerJoined(this, new GamerJoinedEventArgs(gamer));
        }

        private void RemoveGamer(NetworkGamer gamer)
        {
            if (!_allGamers.Remove(gamer))
                return;
            if (GamerLeft != null)
                GamerLeft(this, new GamerLeftEventArgs(gamer));
        }

        internal void Send(LocalNetworkGamer sender, byte[] data, NetworkGamer recipient)
        {
            if (!_isHost)
            {
                _hostConnection.Send(DataMessage, w => WriteData(w, recipient == null ? ToAll : recipient.Id, data));
                return;
            }
            if (recipient == null || recipient.IsLocal)
                Enqueue(() => _local.Deliver(sender, data));
            lock (_lock)
            {
                foreach (Connection client in _clients)
                {
                    if (recipient == null || recipient == client.Gamer)
                        client.Send(DataMessage, w => WriteData(w, sender.Id, data));
                }
            }
        }

        private static void WriteData(BinaryWriter writer, byte id, byte[] data)
        {
            writer.Write(id);
            writer.Write(data.Length);
            writer.Write(data);
        }

        private void AcceptClients()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }
                StartThread(() => ServeClient(new Connection(client)));
            }
        }

        private void ServeClient(Connection connection)
        {
            NetworkGamer gamer;
            try
            {
                // A Find probe closes before it says anything.
                if (connection.Reader.ReadByte() != JoinMessage)
                    throw new IOException();
                string gamertag = connection.Reader.ReadString();
                lock (_lock)
                {
                    if (_disposed || _clients.Count + 1 >= _maxGamers)
                    {
                        connection.Send(RefusedMessage, w => { });
                        throw new IOException();
                    }
                    gamer = new NetworkGamer(_nextId++, gamertag);
                    connection.Gamer = gamer;
                    List<NetworkGamer> known = new List<NetworkGamer>();
                    known.Add(_local);
                    foreach (Connection client in _clients)
                    {
                        known.Add(client.Gamer);
                        client.Send(JoinedMessage, w => { w.Write(gamer.Id); w.Write(gamer.Gamertag); });
                    }
                    known.Add(gamer);
                    _clients.Add(connection);
                    Enqueue(() => AddGamer(gamer));
                    connection.Send(WelcomeMessage, w =>
                    {
                        w.Write(gamer.Id);
                        w.Write((byte)known.Count);
                        foreach (NetworkGamer g in known)
                        {
                            w.Write(g.Id);
                            w.Write(g.Gamertag);
                        }
                    });
                }
            }
            catch (Exception)
            {
                connection.Close();
                return;
            }
            try
            {
                while (connection.Reader.ReadByte() == DataMessage)
                {
                    byte recipient = connection.Reader.ReadByte();
                    byte[] data = connection.Reader.ReadBytes(connection.Reader.ReadInt32());
                    lock (_lock)
                    {
                        if (recipient == 0 || recipient == ToAll)
                            Enqueue(() => _local.Deliver(gamer, data));
                        foreach (Connection client in _clients)
                        {
                            if (client != connection && (recipient == ToAll || recipient == client.Gamer.Id))
                                client.Send(DataMessage, w => WriteData(w, gamer.Id, data));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The peer or this session closed the connection.
            }
            lock (_lock)
            {
                connection.Close();
                if (!_clients.Remove(connection))
                    return;
                foreach (Connection client in _clients)
                    client.Send(LeftMessage, w => w.Write(gamer.Id));
                Enqueue(() => RemoveGamer(gamer));
            }
        }

        private void ReadFromHost()
        {
            try
            {
                while (true)
                {
                    byte kind = _hostConnection.Reader.ReadByte();
                    byte id = _hostConnection.Reader.ReadByte();
                    if (kind == JoinedMessage)
                    {
                        NetworkGamer gamer = new NetworkGamer(id, _hostConnection.Reader.ReadString());
                        _known[id] = gamer;
                        Enqueue(() => AddGamer(gamer));
                    }
                    else if (kind == LeftMessage)
                    {
                        NetworkGamer gamer = _known[id];
                        Enqueue(() => RemoveGamer(gamer));
                    }
                    else
                    {
                        NetworkGamer sender = _known[id];
                        byte[] data = _hostConnection.Reader.ReadBytes(_hostConnection.Reader.ReadInt32());
                        Enqueue(() => _local.Deliver(sender, data));
                    }
                }
            }
            catch (Exception)
            {
                // The peer or this session closed the connection.
            }
            // The reason is always HostEndedSession here, even when the connection simply dropped.
            // XNA gives Disconnected when this machine's connection is lost.
            Enqueue(() =>
            {
                if (SessionEnded != null)
                    SessionEnded(this, new NetworkSessionEndedEventArgs(NetworkSessionEndReason.HostEndedSession));
            });
        }

        /// <summary>
        /// One TCP peer; each message is written whole under a lock.
        /// </summary>
        private class Connection
        {
            private TcpClient _client;
            private BinaryReader _reader;
            private NetworkGamer _gamer;

            public Connection(TcpClient client)
            {
                _client = client;
                _client.NoDelay = true;
                _reader = new BinaryReader(client.GetStream());
            }

            public BinaryReader Reader
            {
                get { return _reader; }
            }

            public NetworkGamer Gamer
            {
                get { return _gamer; }
                set { _gamer = value; }
            }

            public void Send(byte kind, Action<BinaryWriter> body)
            {
                MemoryStream message = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(message);
                writer.Write(kind);
                body(writer);
                lock (this)
                {
                    try
                    {
                        _client.GetStream().Write(message.GetBuffer(), 0, (int)message.Length);
                    }
                    catch (Exception)
                    {
                        // The peer has gone; its reader sees the end.
                    }
                }
            }

            public void Close()
            {
                _client.Close();
            }
        }
    }
}
