using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace rmnp
{
    /// <summary>
    /// One peer of an RMNP end. Every packet starts with its PacketType byte:
    /// Connect [data], Accept, Disconnect [reason], Unreliable [payload],
    /// Reliable [channel, seq (int32), payload], Ack [channel, seq], Ping/Pong [time (int64)].
    /// Reliable packets are resent until acknowledged; each reliable channel numbers its packets
    /// on its own, and ReliableOrdered holds back packets until the ones before them arrived.
    /// </summary>
    public class Connection
    {
        public enum Channel : byte
        {
            Unreliable,
            Reliable,
            ReliableOrdered
        }

        internal enum PacketType : byte
        {
            Connect,
            Accept,
            Disconnect,
            Unreliable,
            Reliable,
            Ack,
            Ping,
            Pong
        }

        private enum State
        {
            Connecting,
            Connected,
            Closed
        }

        private class Pending
        {
            public byte[] Packet;
            public long SentAt;
        }

        /// <summary>
        /// Shortest valid packet of each PacketType.
        /// </summary>
        private static readonly int[] MinLength = { 1, 1, 1, 1, 6, 6, 9, 9 };

        internal readonly IPEndPoint Addr;
        private readonly RMNP owner;
        private readonly object mutex = new object();
        /// <summary>
        /// The connect data, resent while connecting; null on the accepting side.
        /// </summary>
        private readonly byte[] connectData;
        private State state;
        private long lastReceived;
        private long lastConnectSent;
        private long lastPingSent;
        private long rtt;

        private readonly int[] nextOut = new int[3];
        private readonly int[] nextIn = new int[3];
        /// <summary>
        /// Per reliable channel, packets received ahead of nextIn: the payload for ReliableOrdered
        /// (still to deliver), null for Reliable (already delivered).
        /// </summary>
        private readonly Dictionary<int, byte[]>[] inbox = { null, new Dictionary<int, byte[]>(), new Dictionary<int, byte[]>() };
        private readonly Dictionary<(Channel, int), Pending> pending = new Dictionary<(Channel, int), Pending>();

        internal Connection(RMNP owner, IPEndPoint addr, byte[] connectData)
        {
            this.owner = owner;
            this.Addr = addr;
            this.connectData = connectData;
            state = connectData != null ? State.Connecting : State.Connected;
            lastReceived = RMNP.Now;
        }

        public void SendUnreliable(byte[] data)
        {
            lock (mutex)
            {
                if (state == State.Connected)
                {
                    owner.Write(Addr, Packet(PacketType.Unreliable, 1, data));
                }
            }
        }

        public void SendReliable(byte[] data)
        {
            SendReliable(Channel.Reliable, data);
        }

        public void SendReliableOrdered(byte[] data)
        {
            SendReliable(Channel.ReliableOrdered, data);
        }

        /// <summary>
        /// Round trip time in milliseconds of the last answered keep-alive, at most
        /// Config.CfgMaxPing.
        /// </summary>
        public int GetPing()
        {
            lock (mutex)
            {
                return (int)Math.Min(rtt, Config.CfgMaxPing);
            }
        }

        /// <summary>
        /// Sends the reason to the other side (its OnDisconnect gets it) and closes without a local
        /// callback. The packet is sent three times since it is not acknowledged.
        /// </summary>
        public void Disconnect(byte[] reason)
        {
            lock (mutex)
            {
                if (state == State.Closed)
                {
                    return;
                }
                byte[] packet = Packet(PacketType.Disconnect, 1, reason ?? new byte[0]);
                for (int i = 0; i < 3; i++)
                {
                    owner.Write(Addr, packet);
                }
                Close();
            }
        }

        internal static byte[] Packet(PacketType type, int headerLength, byte[] payload)
        {
            byte[] packet = new byte[headerLength + payload.Length];
            packet[0] = (byte)type;
            Buffer.BlockCopy(payload, 0, packet, headerLength, payload.Length);
            return packet;
        }

        /// <summary>
        /// The accepting side: reports the connect, then answers it, so OnConnect is queued before
        /// any packet the peer sends once accepted.
        /// </summary>
        internal void Accept(byte[] data)
        {
            Background.Execute(() => owner.OnConnect?.Invoke(this, data));
            owner.Write(Addr, new byte[] { (byte)PacketType.Accept });
        }

        internal void Receive(byte[] packet)
        {
            PacketType type = (PacketType)packet[0];
            if (packet[0] >= MinLength.Length || packet.Length < MinLength[packet[0]])
            {
                return;
            }
            lock (mutex)
            {
                // While connecting only the answer to the connect counts.
                if (state == State.Closed || (state == State.Connecting && type != PacketType.Accept && type != PacketType.Disconnect))
                {
                    return;
                }
                lastReceived = RMNP.Now;
                switch (type)
                {
                    case PacketType.Connect:
                        // The accept was lost and the peer asks again.
                        if (connectData == null)
                        {
                            owner.Write(Addr, new byte[] { (byte)PacketType.Accept });
                        }
                        break;
                    case PacketType.Accept:
                        if (state == State.Connecting)
                        {
                            state = State.Connected;
                            Background.Execute(() => owner.OnConnect?.Invoke(this, new byte[0]));
                        }
                        break;
                    case PacketType.Disconnect:
                        byte[] reason = packet.Skip(1).ToArray();
                        Close();
                        Background.Execute(() => owner.OnDisconnect?.Invoke(this, reason));
                        break;
                    case PacketType.Unreliable:
                        Deliver(packet.Skip(1).ToArray(), Channel.Unreliable);
                        break;
                    case PacketType.Reliable:
                        ReceiveReliable((Channel)packet[1], BinaryPrimitives.ReadInt32LittleEndian(packet.AsSpan(2)), packet.Skip(6).ToArray());
                        break;
                    case PacketType.Ack:
                        pending.Remove(((Channel)packet[1], BinaryPrimitives.ReadInt32LittleEndian(packet.AsSpan(2))));
                        break;
                    case PacketType.Ping:
                        packet[0] = (byte)PacketType.Pong;
                        owner.Write(Addr, packet);
                        break;
                    case PacketType.Pong:
                        rtt = RMNP.Now - BinaryPrimitives.ReadInt64LittleEndian(packet.AsSpan(1));
                        break;
                }
            }
        }

        /// <summary>
        /// Called by the update thread: times out, resends the connect or unacknowledged packets,
        /// and pings.
        /// </summary>
        internal void Update(long now)
        {
            lock (mutex)
            {
                if (state == State.Closed)
                {
                    return;
                }
                if (now - lastReceived > Config.CfgTimeoutThreshold)
                {
                    Close();
                    Background.Execute(() => owner.OnTimeout?.Invoke(this, null));
                    return;
                }
                if (state == State.Connecting)
                {
                    if (now - lastConnectSent >= Config.CfgResendInterval)
                    {
                        lastConnectSent = now;
                        owner.Write(Addr, Packet(PacketType.Connect, 1, connectData));
                    }
                    return;
                }
                foreach (Pending p in pending.Values)
                {
                    if (now - p.SentAt >= Config.CfgResendInterval + rtt)
                    {
                        p.SentAt = now;
                        owner.Write(Addr, p.Packet);
                    }
                }
                if (now - lastPingSent >= Config.CfgKeepAliveInterval)
                {
                    lastPingSent = now;
                    byte[] ping = new byte[9];
                    ping[0] = (byte)PacketType.Ping;
                    BinaryPrimitives.WriteInt64LittleEndian(ping.AsSpan(1), now);
                    owner.Write(Addr, ping);
                }
            }
        }

        /// <summary>
        /// While connecting the packet waits and goes out on the first update after the accept.
        /// </summary>
        private void SendReliable(Channel channel, byte[] data)
        {
            lock (mutex)
            {
                if (state == State.Closed)
                {
                    return;
                }
                int seq = nextOut[(int)channel]++;
                byte[] packet = Packet(PacketType.Reliable, 6, data);
                packet[1] = (byte)channel;
                BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(2), seq);
                Pending p = new Pending { Packet = packet };
                pending[(channel, seq)] = p;
                if (state == State.Connected)
                {
                    p.SentAt = RMNP.Now;
                    owner.Write(Addr, packet);
                }
            }
        }

        private void ReceiveReliable(Channel channel, int seq, byte[] data)
        {
            if (channel != Channel.Reliable && channel != Channel.ReliableOrdered)
            {
                return;
            }
            // Every copy is acknowledged, since an earlier ack may have been lost.
            byte[] ack = new byte[6];
            ack[0] = (byte)PacketType.Ack;
            ack[1] = (byte)channel;
            BinaryPrimitives.WriteInt32LittleEndian(ack.AsSpan(2), seq);
            owner.Write(Addr, ack);

            int c = (int)channel;
            Dictionary<int, byte[]> received = inbox[c];
            if (seq < nextIn[c] || received.ContainsKey(seq))
            {
                return;
            }
            bool ordered = channel == Channel.ReliableOrdered;
            received[seq] = ordered ? data : null;
            if (!ordered)
            {
                Deliver(data, channel);
            }
            byte[] next;
            while (received.TryGetValue(nextIn[c], out next))
            {
                received.Remove(nextIn[c]);
                nextIn[c]++;
                if (ordered)
                {
                    Deliver(next, channel);
                }
            }
        }

        /// <summary>
        /// Queued under the lock, so packets reach OnPacket in the order they were accepted.
        /// </summary>
        private void Deliver(byte[] data, Channel channel)
        {
            Background.Execute(() => owner.OnPacket?.Invoke(this, data, channel));
        }

        private void Close()
        {
            state = State.Closed;
            pending.Clear();
            owner.Remove(this);
        }
    }
}
