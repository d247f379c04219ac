using System.Reflection;
using UnityEngine;

/// <summary>
/// Base of the behaviours of a networked object; the <see cref="NetIdentity"/> on the same object
/// calls their [NetRpc] methods.
/// </summary>
public class NetBehaviour : MonoBehaviour
{
    private NetIdentity identity;

    public NetIdentity netIdentity
    {
        get
        {
            if (identity == null)
            {
                identity = GetComponent<NetIdentity>();
            }
            return identity;
        }
    }

    /// <summary>
    /// True on the client that owns this object.
    /// </summary>
    public bool isLocalPlayer
    {
        get { return netIdentity != null && netIdentity.hasAuthority; }
    }

    /// <summary>
    /// Sends packet 13 (RPC) with the call's [NetRpc] id and the serialized payload to the server,
    /// which passes it on to the other players. It is not run here; callers that want it locally
    /// call it themselves. Ordered, so start and stop messages arrive in the order they were sent.
    /// </summary>
    public void SendRpc(RpcCall call, RpcDataSerializer serializer = null)
    {
        byte id = call.Method.GetCustomAttribute<NetRpcAttribute>().id;
        netIdentity.connection.SendReliableOrdered(NetUtil.QuickWrite(w =>
        {
            w.Write((byte)NetworkManager.PacketId.RPC);
            w.Write(id);
            if (serializer != null)
            {
                serializer(w);
            }
        }));
    }
}
