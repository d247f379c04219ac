/*
 * Spawn location for one team that uses trigger callbacks to count, per team, the players standing
 * inside it. GetEnemyPlayersAround sums those counts for the teams that count against the asking
 * player, while CanSpawn only compares team numbers.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnPoint : MonoBehaviour
{

    public int team;

    /// <summary>
    /// This list holds the collider instance IDs already counted, so OnTriggerStay, which keeps
    /// firing while a collider stays inside, adds each player only once.
    /// </summary>
    private List<int> containedPlayers = new List<int>();
    private Dictionary<int, int> teamsMap = new Dictionary<int, int>();

    private void OnTriggerStay(Collider collider)
    {
        var playerID = collider.GetInstanceID();
        // Only a collider tagged Player that is a CapsuleCollider is counted.
        if ((collider.tag == "Player") && ((collider as CapsuleCollider) != null) && !containedPlayers.Contains(playerID))
        {
            containedPlayers.Add(playerID);
            NetIdentity identity = collider.transform.root.GetComponent<NetIdentity>();
            if (!teamsMap.ContainsKey(identity.owner.team))
            {
                teamsMap.Add(identity.owner.team, 0);
            }
            // A team's count is created at 0 the first time it is seen, then incremented.
            teamsMap[identity.owner.team] = teamsMap[identity.owner.team] + 1;
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        var playerID = collider.GetInstanceID();
        if ((collider.tag == "Player") && ((collider as CapsuleCollider) != null) && containedPlayers.Contains(playerID))
        {
            containedPlayers.Remove(playerID);
            NetIdentity identity = collider.transform.root.GetComponent<NetIdentity>();
            // The count is decremented only for a team already present, and teams at 0 stay in the
            // map.
            if (teamsMap.ContainsKey(identity.owner.team))
            {
                teamsMap[identity.owner.team] = teamsMap[identity.owner.team] - 1;
            }
        }
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    public Quaternion GetRotation()
    {
        return transform.rotation;
    }

    public bool CanSpawn(NetPlayer player)
    {
        return player.team == team;
    }

    public int GetEnemyPlayersAround(NetPlayer player)
    {
        int count = 0;
        foreach (KeyValuePair<int, int> entry in teamsMap)
        {
            // Team 0 counts every team, its own included. With {1: 2, 2: 3}, a team-1 player gets
            // 3 and a team-0 player gets 5.
            if(player.team == 0 || entry.Key != player.team) {
                count += entry.Value;
            }

        }
        return count;
    }

}
