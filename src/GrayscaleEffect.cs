/*
 * Raises the strength of the Grayscale component over time. A manual request sets the timing, and
 * without one the game's remaining time drives it once ten or fewer remain.
 */
using UnityEngine;

public class GrayscaleEffect : MonoBehaviour
{
    private const int GRAYSCALE_START_TIME = 10;

    public Grayscale grayscale;

    private float forceStart;
    private float forceDuration;

    public void DoManually(float duration) {
        this.grayscale.enabled = true;
        this.forceStart = Time.time;
        this.forceDuration = duration;
    }

    void Update() {

        if (this.forceStart > 0) {
            // Using the current amount as the lower clamp bound means the effect only grows. For
            // example, 2 seconds into a 4-second request gives a target of 0.5.
            float targetAmount = Mathf.Clamp((Time.time - this.forceStart) / this.forceDuration, grayscale.effectAmount, 1);
            grayscale.effectAmount = Mathf.Lerp(grayscale.effectAmount, 
                                                targetAmount, 
                                                Time.deltaTime * 20f);
        } else {
            int timeleft = Manager.Game().GetTimeLeft();
            // A value of -1 leaves the effect unchanged.
            if (timeleft == -1) { return; }

            if (timeleft <= GRAYSCALE_START_TIME) {
                // At 10 left the target is 0, at 6 it is 0.5, and at 2 it is 1. Values below 2 are
                // clamped to 1.
                float targetAmount = Mathf.Clamp(1f - (timeleft - 2) / 8f, grayscale.effectAmount, 1);
                this.grayscale.enabled = true;
                grayscale.effectAmount= Mathf.Lerp(grayscale.effectAmount, 
                                                    targetAmount, 
                                                    Time.deltaTime);
            }
        }




    }
}
