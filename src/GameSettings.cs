/// <summary>
/// Holds the match rules with their defaults. maxTime is in seconds, and -1 makes GameManager run
/// without a countdown.
/// </summary>
public class GameSettings
{
    public bool onlyHeadshots    = false;
    public byte maxPlayers       = 8;

    public short maxScore        = -1;
    public short maxTime         = 300;
    public bool regenerateHealth = true;

    public float maxHealth              = 100.0f;
    public float headshotDamageFactor   = 1.25f;

    public bool  killCam         = true;
}
