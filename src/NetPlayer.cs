using UnityEngine;

/// <summary>
/// A player of the match as announced by PLAYER_JOIN. gameObject and netIdentity are set while the
/// player is spawned.
/// </summary>
public class NetPlayer
{
    public class Points
    {
        public short score;
        public byte kills;
        public byte deaths;
        public byte assists;
    }

    public byte id;
    public string name;
    public byte team;
    public bool zombie;
    public byte level;
    public PlayerLoadout.Loadout loadout;
    public Points points;

    public GameObject gameObject;
    public NetIdentity netIdentity;

    /// <summary>
    /// Null while the player is not spawned.
    /// </summary>
    public Player GetPlayer()
    {
        return this.gameObject ? this.gameObject.GetComponent<Player>() : null;
    }

    public byte GetSkin()
    {
        return this.zombie ? this.loadout.zombieSkin : this.loadout.humanSkin;
    }

    /// <summary>
    /// Destroys the spawned object, if any; the player stays in the match.
    /// </summary>
    public void DestroyObject()
    {
        if (this.gameObject)
        {
            Object.Destroy(this.gameObject);
        }
        this.gameObject = null;
        this.netIdentity = null;
    }
}
