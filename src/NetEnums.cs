using System;

/// <summary>
/// Old names of message and RPC ids, kept for the RPCs still declared with them.
/// </summary>
[Obsolete("Use Ids and NetworkManager.PacketId")]
public enum NetMessageData : byte
{
    PLAYER_HIT = 3,
    WEAPON_CHANGE = 41,
    WEAPON_FIRE_OTHER = 50,
    WEAPON_HIT_OTHER = 51
}

/// <summary>
/// First byte of a client command; the same numbers as NetworkManager.PacketId.
/// </summary>
public enum NetCmd : byte
{
    Hit = 8
}

public enum DamageType : byte
{
    Normal = 0
}

/// <summary>
/// The project's own layers, numbered as in the engine's layer table.
/// </summary>
public enum GameLayer
{
    LocalPlayer = 8,
    RemotePlayer = 9,
    PlayerCollider = 10,
    LocalWeapon = 11,
    Ground = 12
}
