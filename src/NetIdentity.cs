using System;
using System.Collections.Generic;
using System.Reflection;
using rmnp;
using UnityEngine;

/// <summary>
/// Ties a spawned object to its <see cref="NetPlayer"/>. NetworkManager sets the fields after
/// instantiating the object and then calls Init.
/// </summary>
public class NetIdentity : MonoBehaviour
{
    public NetPlayer owner;
    public bool hasAuthority;
    public Connection connection;

    private Dictionary<byte, List<Action<byte[]>>> rpcs = new Dictionary<byte, List<Action<byte[]>>>();

    /// <summary>
    /// Collects the [NetRpc] methods of every <see cref="NetBehaviour"/> on this object, whatever
    /// their access.
    /// </summary>
    public void Init()
    {
        rpcs.Clear();
        foreach (NetBehaviour behaviour in GetComponents<NetBehaviour>())
        {
            foreach (MethodInfo method in behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                NetRpcAttribute rpc = method.GetCustomAttribute<NetRpcAttribute>();
                if (rpc == null)
                {
                    continue;
                }
                if (!rpcs.ContainsKey(rpc.id))
                {
                    rpcs.Add(rpc.id, new List<Action<byte[]>>());
                }
                rpcs[rpc.id].Add((Action<byte[]>)method.CreateDelegate(typeof(Action<byte[]>), behaviour));
            }
        }
    }

    /// <summary>
    /// Runs every method registered for id, disabled behaviours included. Unknown ids are ignored.
    /// </summary>
    public void HandleRpc(byte id, byte[] data)
    {
        if (rpcs.TryGetValue(id, out List<Action<byte[]>> handlers))
        {
            foreach (Action<byte[]> handler in handlers)
            {
                handler(data);
            }
        }
    }
}
