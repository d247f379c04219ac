/*
 * Adapts the rmnp base class into a client for one server. The constructor routes the base
 * callbacks to public delegates that callers assign, and calls Init with the server string.
 * Connect opens an IPv4 UDP socket, starts listening and sends the handshake. A disconnect from
 * the server runs the caller's handler, then queues Destroy on the Background worker.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace rmnp
{
    class Client : RMNP
    {
        public Connection Server;
        public Action<Connection, byte[]> ServerConnect;
        public Action<Connection, byte[]> ServerDisconnect;
        public Action<Connection, byte[]> ServerTimeout;
        public Action<Connection, byte[], Connection.Channel> PacketHandler;

        public Client(string server)
        {
            readFunc = ReadNext;
            this.writeFunc = Send;
            this.OnConnect = (connection, packet) =>
            {
                // The public delegates are invoked with null-conditional calls, so an unassigned
                // handler is simply skipped.
                this.ServerConnect?.Invoke(connection, packet);
            };
            this.OnDisconnect = (connection, packet) =>
            {
                this.ServerDisconnect?.Invoke(connection, packet);
                // Destroy runs later on the Background queue rather than inside the disconnect
                // callback.
                Background.Execute(() =>
                {
                    this.Destroy();
                });
            };
            this.OnTimeout = (connection, packet) =>
            {
                this.ServerTimeout?.Invoke(connection, packet);
            };
            this.OnValidation = (addr, packet) =>
            {
                return false;
            };
            this.OnPacket = (connection, packet, channel) =>
            {
                this.PacketHandler?.Invoke(connection, packet, channel);
            };
            this.Init(server);
        }

        public void Connect(byte[] data)
        {
            this.SetSocket(new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp));
            this.Listen();
            // The handshake bytes go to Address, and the returned connection is kept as Server for
            // callers that send to it.
            this.Server = this.ConnectClient(this.Address, data);
        }

        public void Disconnect()
        {
            this.Destroy();
            this.Server = null;
        }

        private void ReadNext(Socket socket, ref byte[] buffer, out int length, out IPEndPoint addr, out bool next)
        {
            try
            {
                length = socket.Receive(buffer);
                // Receive does not report the sender, so every datagram is attributed to the
                // server's address.
                addr = this.Address;
                next = true;
            }
            catch
            {
                length = 0;
                addr = null;
                next = false;
            }
        }

        private static void Send(Socket socket, IPEndPoint addr, ref byte[] buffer)
        {
            // The whole buffer is sent, so its length must match the datagram size.
            socket.SendTo(buffer, addr);
        }
    }
}
