/*
 * Destroys its GameObject 60 seconds after being enabled. Live instances are kept in a static
 * registry, keyed by hash code and held through weak references, so DecayAll can destroy every one
 * still alive at once and then empty the registry.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerDecay : MonoBehaviour
{
    private const float DELAY = 60f;

    private static readonly Dictionary<int, System.WeakReference> instances = new Dictionary<int, System.WeakReference>();

    public static void DecayAll()
    {
        foreach (System.WeakReference wr in new List<System.WeakReference>(instances.Values))
        {
            if (wr.IsAlive)
            {
                ((PlayerDecay)wr.Target).Remove();
            }
        }

        instances.Clear();
    }

    private void OnEnable()
    {
        Invoke("Remove", DELAY);
        int hash = this.GetHashCode();
        // If the hash key is already present, the existing entry is kept.
        if (!instances.ContainsKey(hash))
        {
            instances.Add(hash, new System.WeakReference(this));
        }
    }

    private void OnDisable()
    {
        instances.Remove(this.GetHashCode());
    }

    private void Remove()
    {
        Destroy(gameObject);
    }
}
