/*
 * Opens the extra shop, resets its nextChange to 0, then opens the skins tab.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuSkins : MonoBehaviour {

    public Button bExtraShop, bSkins;
    public ExtraShopManager shop;

    public void GoToCharacter() {
        bExtraShop.onClick.Invoke();
        shop.nextChange = 0;
        bSkins.onClick.Invoke();
    }

}
