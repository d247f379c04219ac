using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace rmnp
{
    /// <summary>
    /// One end of the protocol, client or server: owns the socket, keeps one Connection per remote
    /// address and runs the listener and update threads. Callbacks run on the Background worker,
    /// except OnValidation, which runs on a listener thread, one validation at a time.
    /// </summary>
    public class RMNP
    {
        public delegate void ReadFunc(Socket socket, ref byte[] buffer, out int length, out IPEndPoint addr, out bool next);
        public delegate void WriteFunc(Socket socket, IPEndPoint addr, ref byte[] buffer);

        private const int BufferSize = 65536;
        /// <summary>
        /// Live instances that started the Background worker; the last Destroy stops it.
        /// </summary>
        private static int liveCount;

        /// <summary>
        /// Reads one datagram into buffer; next false ends that listener thread.
        /// </summary>
        protected ReadFunc readFunc;
        /// <summary>
        /// Sends the whole buffer to addr.
        /// </summary>
        protected WriteFunc writeFunc;

        /// <summary>
        /// On the server the packet is the connect data; on the client it is empty.
        /// </summary>
        public Action<Connection, byte[]> OnConnect;
        /// <summary>
        /// The other side disconnected (or refused the connect); the packet is its reason.
        /// </summary>
        public Action<Connection, byte[]> OnDisconnect;
        /// <summary>
        /// Nothing heard for Config.CfgTimeoutThreshold; the packet is null.
        /// </summary>
        public Action<Connection, byte[]> OnTimeout;
        /// <summary>
        /// Decides whether a connect from an unknown address with this data is accepted.
        /// </summary>
        public Func<IPEndPoint, byte[], bool> OnValidation;
        public Action<Connection, byte[], Connection.Channel> OnPacket;

        public IPEndPoint Address { get; private set; }

        private readonly object mutex = new object();
        private readonly object validation = new object();
        private readonly Dictionary<IPEndPoint, Connection> connections = new Dictionary<IPEndPoint, Connection>();
        private readonly Dictionary<IPEndPoint, byte[]> refusals = new Dictionary<IPEndPoint, byte[]>();
        private Socket socket;
        private bool listening;

        internal static long Now
        {
            get { return Environment.TickCount64; }
        }

        /// <summary>
        /// The address is "host:port"; a host name resolves to its first IPv4 address.
        /// </summary>
        public void Init(string address)
        {
            int colon = address.LastIndexOf(':');
            string host = address.Substring(0, colon);
            IPAddress ip;
            if (!IPAddress.TryParse(host, out ip))
            {
                ip = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            }
            Address = new IPEndPoint(ip, int.Parse(address.Substring(colon + 1)));
        }

        /// <summary>
        /// A server binds the socket to Address before handing it over; an unbound socket gets a free
        /// local port in Listen.
        /// </summary>
        public void SetSocket(Socket socket)
        {
            this.socket = socket;
        }

        public void Listen()
        {
            Socket s = socket;
            if (!s.IsBound)
            {
                s.Bind(new IPEndPoint(IPAddress.Any, 0));
            }
            lock (mutex)
            {
                if (!listening)
                {
                    listening = true;
                    Interlocked.Increment(ref liveCount);
                }
            }
            Background.Start();
            for (int i = 0; i < Config.CfgParallelListenerCount; i++)
            {
                StartThread(() => ListenLoop(s));
            }
            StartThread(() => UpdateLoop(s));
        }

        /// <summary>
        /// Starts connecting to addr; OnConnect follows once accepted, OnDisconnect if refused.
        /// </summary>
        public Connection ConnectClient(IPEndPoint addr, byte[] data)
        {
            Connection connection = new Connection(this, addr, data ?? new byte[0]);
            lock (mutex)
            {
                connections[addr] = connection;
            }
            connection.Update(Now);
            return connection;
        }

        /// <summary>
        /// Called by a server inside OnValidation before it returns false: the refusal sent to addr
        /// carries this reason instead of an empty one.
        /// </summary>
        public void Refuse(IPEndPoint addr, byte[] reason)
        {
            lock (mutex)
            {
                refusals[addr] = reason;
            }
        }

        /// <summary>
        /// Disconnects every connection with an empty reason (no local callbacks), closes the socket
        /// and ends its threads. Calling it again does nothing.
        /// </summary>
        public void Destroy()
        {
            Connection[] open;
            lock (mutex)
            {
                open = connections.Values.ToArray();
            }
            foreach (Connection connection in open)
            {
                connection.Disconnect(new byte[0]);
            }
            Socket s;
            bool last;
            lock (mutex)
            {
                s = socket;
                socket = null;
                connections.Clear();
                last = listening && Interlocked.Decrement(ref liveCount) == 0;
                listening = false;
            }
            if (s != null)
            {
                s.Close();
            }
            if (last)
            {
                Background.Stop();
            }
        }

        internal void Write(IPEndPoint addr, byte[] packet)
        {
            Socket s = socket;
            if (s == null)
            {
                return;
            }
            try
            {
                writeFunc(s, addr, ref packet);
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        internal void Remove(Connection connection)
        {
            lock (mutex)
            {
                Connection current;
                if (connections.TryGetValue(connection.Addr, out current) && current == connection)
                {
                    connections.Remove(connection.Addr);
                }
            }
        }

        private static void StartThread(ThreadStart loop)
        {
            new Thread(loop) { IsBackground = true }.Start();
        }

        private void ListenLoop(Socket s)
        {
            byte[] buffer = new byte[BufferSize];
            while (socket == s)
            {
                int length;
                IPEndPoint addr;
                bool next;
                readFunc(s, ref buffer, out length, out addr, out next);
                if (!next)
                {
                    break;
                }
                if (length > 0 && addr != null)
                {
                    byte[] packet = new byte[length];
                    Buffer.BlockCopy(buffer, 0, packet, 0, length);
                    Receive(addr, packet);
                }
            }
        }

        private void UpdateLoop(Socket s)
        {
            while (socket == s)
            {
                Connection[] open;
                lock (mutex)
                {
                    open = connections.Values.ToArray();
                }
                long now = Now;
                foreach (Connection connection in open)
                {
                    connection.Update(now);
                }
                Thread.Sleep(Config.CfgUpdateInterval);
            }
        }

        private void Receive(IPEndPoint addr, byte[] packet)
        {
            Connection connection = Find(addr);
            if (connection != null)
            {
                connection.Receive(packet);
                return;
            }
            // Only a connect opens a connection; anything else from an unknown address is dropped.
            // One validation at a time, so repeated copies of a connect cannot both be accepted.
            if (packet[0] == (byte)Connection.PacketType.Connect)
            {
                lock (validation)
                {
                    if (Find(addr) == null)
                    {
                        Validate(addr, packet.Skip(1).ToArray());
                    }
                }
            }
        }

        private Connection Find(IPEndPoint addr)
        {
            Connection connection;
            lock (mutex)
            {
                connections.TryGetValue(addr, out connection);
            }
            return connection;
        }

        private void Validate(IPEndPoint addr, byte[] data)
        {
            if (OnValidation != null && OnValidation(addr, data))
            {
                Connection connection = new Connection(this, addr, null);
                lock (mutex)
                {
                    connections[addr] = connection;
                }
                connection.Accept(data);
                return;
            }
            byte[] reason;
            lock (mutex)
            {
                if (!refusals.Remove(addr, out reason))
                {
                    reason = new byte[0];
                }
            }
            Write(addr, Connection.Packet(Connection.PacketType.Disconnect, 1, reason));
        }
    }
}
