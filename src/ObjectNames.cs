/*
 * Looks up an object's localized name by id, in upper case.
 */
using SimpleLocalization;
public class ObjectNames {
	public static string Get(string id) {
		return I18n.Get("object.name." + id).ToUpper();
	}
}
