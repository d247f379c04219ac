/*
 * Closes a window by setting its animator's open flag to false and deactivating the object 0.2
 * seconds later.
 */
using System.Collections;
using UnityEngine;

public class WindowManager : MonoBehaviour {

    public void Close() {
        GetComponent<Animator>().SetBool("open", false);
        StartCoroutine(SetInactive());
    }

    private IEnumerator SetInactive() {
        yield return new WaitForSeconds(.2f);
        gameObject.SetActive(false);
    }

}
