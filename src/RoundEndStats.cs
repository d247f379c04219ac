/*
 * Reveals each entry of views in order, one every 0.35 seconds, by starting a new coroutine for
 * the next index.
 */
using UnityEngine;
using System.Collections;

public class RoundEndStats : MonoBehaviour
{
    public GameObject[] views;


    void Start()
    {
        StartCoroutine(Next());
    }

    IEnumerator Next(int index = 0)
    {
        this.views[index].SetActive(true);
        yield return new WaitForSeconds(0.35f);

        if (++index < this.views.Length)
            StartCoroutine(Next(index));
    }
}
