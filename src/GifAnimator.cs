/*
 * Cycles an Image through its frames, picking the frame from elapsed time times fps.
 */
using UnityEngine;

public class GifAnimator : MonoBehaviour
{
    public Sprite[] frames;
    public int fps = 10;

    void Update()
    {
        int frame = (int)(Time.time * fps % frames.Length);
        this.GetComponent<UnityEngine.UI.Image>().sprite = this.frames[frame];
    }
}
