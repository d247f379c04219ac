/*
 * Hides its own GameObject as soon as any touch begins, closing the panel.
 */
using UnityEngine;

public class InfoManager : MonoBehaviour
{
	void Update()
	{
		for (int i = 0; i < Input.touchCount; i++)
		{
			if (Input.GetTouch(i).phase == TouchPhase.Began)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
