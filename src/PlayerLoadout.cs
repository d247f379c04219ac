using System;
using System.Collections.Generic;
using UnityEngine;


public class PlayerLoadout : PlayerPart
{
    public GameObject grenadePref;
    public AudioSource weaponChangeSound;
    private bool isStartup = true;

    /// <summary>
    /// The loadout the player had when spawned
    /// </summary>
    private Loadout loadout;

    /// <summary>
    /// Slot index of the weapon the player is holding
    /// </summary>
    private int currentWeapon;

    /// <summary>
    /// List of all weapons that we have
    /// </summary>
    private List<Weapon> weapons;

    /// <summary>
    /// The last weapon we were holding
    /// </summary>
    private Weapon oldWeapon;

    /// <summary>
    /// How many grenades we currently have
    /// </summary>
    private int grenades;

    public override bool IsLocalPlayerOnly()
    {
        return false;
    }

    void Start()
    {
        // Both local and remote copies build their weapons from the owning connection's loadout,
        // so every client creates the same three slots.
        this.loadout = netIdentity.owner.loadout;

        this.weapons = new List<Weapon>();
        this.weapons.Add(CreateWeapon(0, loadout.primary));
        this.weapons.Add(CreateWeapon(1, loadout.secondary));
        // The special slot is nullable, so this entry can be null; index 2 must still exist so
        // slot numbers stay 0, 1, 2 as they travel over the network.
        this.weapons.Add(CreateWeapon(2, loadout.special));

        // currentWeapon may already have been set by PreSetCurrentWeapon before Start runs;
        // otherwise it is 0 and the primary slot is shown.
        this.weapons[currentWeapon].SetActive(true);
        // Forced so the change runs even though currentWeapon already equals the slot; this is the
        // only path that clears isStartup, once PostChangeWeapon runs.
        this.ChangeWeapon(currentWeapon, true, true);

        this.RefillGrenades();
        this.LoadSkin(netIdentity.owner.GetSkin());
    }

    private void LoadSkin(byte id)
    {
        // Disable the current skin
        if (player.activeSkin != null)
        {
            player.activeSkin.gameObject.SetActive(false);
        }

        // Set the skin in the character
        var skin = player.character.transform.Find("s8").gameObject;
        foreach (Transform child in player.character.transform)
        {
            if (child.name == "s" + id)
            {
                skin = child.gameObject;
                break;
            }
        }
        player.activeSkin = skin.GetComponent<Renderer>();
        skin.SetActive(true);

        // Set the skin in our own effects
        foreach (Transform child in player.effectRoot.transform)
        {
            if (child.name == "s" + id)
            {
                child.gameObject.SetActive(true);
                // Moved to layer 0 so this player's own skin effects render like any other object.
                Util.SetLayer(child.gameObject, 0);
                break;
            }
        }
    }

    /// <summary>
    /// Creates a weapon in a certain slot with a certain weapon id
    /// </summary>
    
    private Weapon CreateWeapon(byte slot, byte? id)
    {
        // An empty slot stays null in the weapon list; callers that index weapons directly must
        // handle null entries.
        if (!id.HasValue)
        {
            return null;
        }

        // Stats and the child object are looked up by the same "w" + id name, so the stats key and
        // the prefab child name must match.
        var stats = StatsManager.GetStats<WeaponStats>("w" + id);
        foreach (Transform child in this.player.weaponRoot.transform)
        {
            if (child.name == "w" + id)
            {
                var weapon = child.GetComponent<Weapon>();
                if (weapon != null)
                {
                    weapon.Init(stats);

                    // Extensions
                    if (slot == 0)
                    {
                        // Only the primary slot gets extensions; primaryExtensions must have at
                        // least four entries, in the order color, themed color, light, scope.
                        if (loadout.primaryExtensions[0] != null)
                        {
                            weapon.AddExtension("e" + loadout.primaryExtensions[0]); // Color
                        }
                        if (loadout.primaryExtensions[1] != null)
                        {
                            weapon.AddExtension("e" + loadout.primaryExtensions[1]); // Themed Color
                        }
                        if (loadout.primaryExtensions[2] != null)
                        {
                            weapon.AddExtension("el" + loadout.primaryExtensions[2]); // Light
                        }
                        if (loadout.primaryExtensions[3] != null)
                        {
                            weapon.AddExtension("es" + loadout.primaryExtensions[3]); // Scope
                        }
                    }

                    // Local weapons go on their own layer so they are drawn separately from remote
                    // players' weapons.
                    weapon.SetObjectLayer(player.isLocalPlayer ? "LocalWeapon" : Player.REMOTE_PLAYER);
                    // Every weapon starts hidden; only the selected slot is turned on later in
                    // Start or PostChangeWeapon.
                    weapon.SetActive(false);
                    return weapon;
                }
            }
        }
        Debug.LogError("No weapon with name 'w" + id + "' was found in the player prefab!");
        return null;
    }

    /// <summary>
    /// Gets the loadout that the player has
    /// </summary>
    
    public Loadout GetLoadout()
    {
        return this.loadout;
    }

    /// <summary>
    /// Changes the weapon that the player is holding
    /// </summary>
    
    public void ChangeWeapon(Int32 slot, bool force=false, bool animate = true)
    {
        // The sound, the events and the network send all run only when the slot changes or the
        // call is forced, and only for a slot that holds a weapon.
        if ((this.currentWeapon != slot || force) && weapons[slot] != null)
        {
            this.weaponChangeSound.Play();
            // Read before the change; during startup GetCurrentWeapon returns null, so nothing is
            // hidden afterwards.
            this.oldWeapon = GetCurrentWeapon();
            // An empty special slot (a null entry) never gets here, so the events and
            // PostChangeWeapon get a weapon.
            Weapon newWeapon = weapons[slot];

            // SendMessage reaches every component on this object, so all PlayerPart subclasses get
            // OnWeaponWillChange before the change.
            SendMessage("OnWeaponWillChange", newWeapon);

            if (!animate)
            {
                PostChangeWeapon(newWeapon);
            }
            else
            {
                // With animation on, the swap is left to whichever OnWeaponChange handler later
                // calls PostChangeWeapon.
                SendMessage("OnWeaponChange", newWeapon);
            }

            // Send to server
            if (isLocalPlayer)
            {
                // Message 4 followed by the slot byte. Only the owner sends it, and
                // RpcWeaponChange ignores it on the local player, so it does not echo back.
                netIdentity.connection.SendReliable(new byte[] { (byte)NetworkManager.PacketId.PLAYER_CHANGE_WEAPON, (byte)slot });
            }
        }
    }

    public void PostChangeWeapon(Weapon weapon)
    {
        if (this.oldWeapon)
        {
            this.oldWeapon.SetActive(false);
        }
        this.isStartup = false;
        // The index comes from the weapon itself, so this stays correct even if the slot passed to
        // ChangeWeapon was different.
        this.currentWeapon = GetWeaponIndex(weapon);
        weapon.SetActive(true);
        SendMessage("OnWeaponDidChange", weapon);
    }

    /// <summary>
    /// Gets the weapon object of the current weapon
    /// </summary>

    public Weapon GetCurrentWeapon()
    {
        // Returns null until the first PostChangeWeapon has run, so startup code never sees a
        // half-built weapon.
        if (!isStartup && this.weapons != null && this.currentWeapon >= 0 && this.currentWeapon < this.weapons.Count)
            return this.weapons[this.currentWeapon];
        else
            return null;
    }

    /// <summary>
    /// Gets the slot of the current weapon
    /// </summary>
    
    public int GetCurrentWeaponIndex()
    {
        return this.currentWeapon;
    }

    /// <summary>
    /// Get the weapon object of a weapon slot
    /// </summary>
    
    public Weapon GetWeapon(int i)
    {
        return this.weapons[i];
    }

    /// <summary>
    /// Gets the index of a weapon
    /// </summary>
    
    public int GetWeaponIndex(Weapon weapon)
    {
        return this.weapons.IndexOf(weapon);
    }

    /// <summary>
    /// Gets amount of weapons we have
    /// </summary>

    public int GetWeaponCount()
    {
        return this.weapons.Count;
    }

    /// <summary>
    /// Refills the amount of grenades to starting grenades
    /// </summary>
    
    public void RefillGrenades()
    {
        this.grenades = this.loadout.grenades;
    }

    /// <summary>
    /// Check if we can use a grenade
    /// </summary>
    
    public bool HasGrenades()
    {
        return this.grenades > 0;
    }

    /// <summary>
    /// Get how many grenades we have left
    /// </summary>
    
    public int GetGrenades()
    {
        return this.grenades;
    }

    /// <summary>
    /// Use a grenade, deducted from the amount we have
    /// </summary>
    
    public void UseGrenade()
    {
        // There is no lower bound here; callers check HasGrenades first, or the count goes
        // negative.
        this.grenades--;
    }

    /// <summary>
    /// Doesn't call any messages, used to initialize the "currentWeapon" variable
    /// </summary>

    internal void PreSetCurrentWeapon(int slot)
    {
        this.currentWeapon = slot;
    }

#pragma warning disable CS0618

    /// <summary>
    /// Handles a ``Weapon change`` RPC message from the network
    /// </summary>
    /// <param name="data">Raw message data from the network</param>
    
    [NetRpc((byte)NetMessageData.WEAPON_CHANGE)]
    public void RpcWeaponChange(byte[] data)
    {
        // Only one byte in the range 0 to 2 is accepted, which keeps weapons[slot] in bounds. The
        // byte check against 0 is always true.
        if (!this.isLocalPlayer && data != null && data.Length == 1 && data[0] >= 0 && data[0] <= 2)
        {
            // Defaults are used (not forced, animated), so a repeated slot does nothing.
            this.ChangeWeapon(data[0]);
        }
    }


#pragma warning restore CS0618

    /// <summary>
    /// A player loadout
    /// </summary>

    public struct Loadout
    {
        public byte primary;
        public byte secondary;
        public byte? special;

        // 0 - 5
        public byte primaryLevel;
        // Color, themed color, light, scope
        public byte?[] primaryExtensions;

        public byte humanSkin;
        public byte zombieSkin;

        public byte? accessory;

        public int grenades;
    }
}
