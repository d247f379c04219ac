/*
 * Record of a chest's price, currency index and rewards JSON. Default has null rewards, which
 * ChestDetails tolerates.
 */
using SimpleJSON;
using UnityEngine;

public class ChestStats {

	public int price;
	public int currency;

	public JSONObject rewards;


	public static ChestStats Default(){
		return new ChestStats(){
			price = 150,
			currency = 0,
			rewards = null
		};
	}

}
