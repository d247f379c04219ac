/// <summary>
/// Stats record for a weapon, covering firing, range, ammo and shop fields. Default supplies a
/// full-auto fallback with ID w0 and leaves the shop fields and extensionFactor at zero.
/// </summary>
public class WeaponStats {

	public Weapon.FireMode fireMode;

	public float damage;
	public float fireSpeed;
	public float reloadTime;
	public float accuracy;
	public float maxRange;
	public float decreaseOverRange;
	public int ammoPerMagazine;
	public int maxMagazines;

	public int price;
	public int currency;
	public int requiredLevel;
	public int rarity;
	public int type;

	public float extensionFactor;

	 public string id;

	public static WeaponStats Default(){
		return new WeaponStats(){
			fireMode = Weapon.FireMode.FULL_AUTO,
			damage = 10.0f,
			fireSpeed = 0.3f,
			reloadTime = 3.0f,
			accuracy = 20.0f,
			maxRange = 100.0f,
            decreaseOverRange = 0.0f,
			ammoPerMagazine = 30,
			maxMagazines = 4,
            id = "w0"
        };
	}

}
