using SimpleLocalization;
public class ObjectNames {
	public static string Get(string obj) {
		// Localized object names are looked up under "object.name." and returned in upper case.
		return I18n.Get("object.name." + obj).ToUpper();
	}
}
