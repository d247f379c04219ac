/*
 * Plain data record for an accessory's price, currency index, value and rarity, with a Default
 * fallback instance.
 */
using UnityEngine;

public class AccessoryStats {

	public int price;

	public int currency;
	public float value;
	public int rarity;
	


	public static AccessoryStats Default(){
		return new AccessoryStats(){
			price = 150,
			currency = 0,
			value = 0.1f,
			rarity = 0
		};
	}

}
