/// <summary>
/// Stats record for a skin, holding its price, value and currency index, with a Default fallback
/// instance.
/// </summary>
public class SkinStats {

	public int price;

	public int value;
	public int currency;


	public static SkinStats Default(){
		return new SkinStats(){
			price = 150,
			value = 0,
			currency = 0
		};
	}

}
