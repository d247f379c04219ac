using System;
using System.IO;

/// <summary>
/// Marks a method of a <see cref="NetBehaviour"/> as the receiver of RPC id. The method takes the
/// payload as byte[], null when empty.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class NetRpcAttribute : Attribute
{
    public readonly byte id;

    public NetRpcAttribute(byte id)
    {
        this.id = id;
    }
}

public delegate void RpcCall(byte[] data);

public delegate void RpcDataSerializer(BinaryWriter writer);
