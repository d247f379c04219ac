/*
 * Stats record for an extension, holding its price, currency index and efficacy, with a Default
 * fallback instance.
 */
using UnityEngine;

public class ExtensionStats {

	public int price;

	public int currency;
	public float efficacy;
	


	public static ExtensionStats Default(){
		return new ExtensionStats(){
			price = 150,
			currency = 0,
			efficacy = 1.5f
		};
	}

}
