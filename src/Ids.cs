/// <summary>
/// Constant identifiers: one achievement key, plus a set of byte codes that name remote calls. The
/// codes are grouped in tens: smooth sync, player events from 30, weapon reload and change from 40,
/// shoot logic from 50 and animations from 80. Every code is a byte, so each must stay within 0 to
/// 255.
/// </summary>
public static class GPGSIds {
    public const string achievement_first_match = "ACHIEVEMENT_ID_PLACEHOLDER";
}

public static class Ids {

    public const byte RPC_SMOOTH_SYNC = 1;

    public const byte RPC_PLAYER_ON_DAMAGE = 30;
    public const byte RPC_PLAYER_ON_DEATH = 31;
    public const byte RPC_PLAYER_ON_ASSIST = 32;
    public const byte RPC_PLAYER_UPDATE_KILL_FEED = 33;
    public const byte RPC_PLAYER_HEALTH_UPDATE = 34;

    public const byte RPC_RELOAD = 40;
    public const byte RPC_CHANGE_WEAPON = 41;

    public const byte RPC_LOGIC_ON_SHOOT = 50;
    public const byte RPC_LOGIC_ON_HIT = 51;
    public const byte RPC_LOGIC_THROW_GRENADE = 52;

    public const byte RPC_ANIMATION_JUMP = 80;
    public const byte RPC_ANIMATION_SHOOT = 81;
    public const byte RPC_ANIMATION_START_SHOOT = 82;
    public const byte RPC_ANIMATION_STOP_SHOOT = 83;
    public const byte RPC_ANIMATION_ABORT_SHOOT = 84;
    public const byte RPC_ANIMATION_RELOAD = 85;
    public const byte RPC_ANIMATION_ABORT_RELOAD = 86;
}
