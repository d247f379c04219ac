using UnityEngine;

[RequireComponent(typeof(Player))]
public class PlayerPart : NetBehaviour
{
    /// <summary>
    /// Collection of components from the parent <see cref="Player"/>
    /// </summary>

    protected Player player;

    /// <summary>
    /// Gets components from <see cref="Player"/>
    /// </summary>
    public virtual void Awake()
    {
        this.player = GetComponent<Player>();
    }

    /// <summary>
    /// Call in <see cref="Manager.BeginGame"/>
    /// </summary>
    public virtual void Activate()
    {
    }

    /// <summary>
    /// True means that this behaviour <b>can only</b> run on the local player, like a local player controller.
    /// </summary>
    /// <remarks>False means that its meant to run on both local and remote players</remarks>

    public virtual bool IsLocalPlayerOnly()
    {
        return true;
    }

    /// <summary>
    /// When the weapon of the player changes
    /// </summary>
    
    public virtual void OnWeaponChange(Weapon nextWeapon)
    {
    }

    /// <summary>
    /// When the weapon of the player will change, called right before animation
    /// </summary>
    
    public virtual void OnWeaponWillChange(Weapon weapon)
    {
    }

    /// <summary>
    /// When the weapon of the player has changed, called right after animation
    /// </summary>
    
    public virtual void OnWeaponDidChange(Weapon weapon)
    {
    }



}
