/*
 * Turns a horizontal swipe of the first touch into a step through the items of whichever shop or
 * loadout manager is assigned.
 */
using UnityEngine;

public class Swipe : MonoBehaviour {
    public LoadoutManager loadoutManager;
    public ChestShopManager chestManager;
    public ExtraShopManager extraManager;

    private Vector2 firstPressPos;
    private Vector2 secondPressPos;
    private Vector2 currentSwipe;

    private float minSwipeDistance;

    void Awake() {
        // Screen.width is an int, so this is integer division: 1080 pixels gives 135.
        minSwipeDistance = Screen.width / 8;
    }

    void Update() {
        if (Input.touches.Length > 0) {
            Touch t = Input.GetTouch(0);
            if (t.phase == TouchPhase.Began) {
                firstPressPos = new Vector2(t.position.x, t.position.y);
            }
            if (t.phase == TouchPhase.Ended) {
                secondPressPos = new Vector2(t.position.x, t.position.y);
                currentSwipe = new Vector2(secondPressPos.x - firstPressPos.x, secondPressPos.y - firstPressPos.y);

                // Moving the finger left by more than the threshold steps forward with +1.
                // Vertical movement is ignored.
                if (currentSwipe.x < 0 && currentSwipe.x < -minSwipeDistance) {
                    Debug.Log("left swipe");
                    Change(1);
                }
                if (currentSwipe.x > 0 && currentSwipe.x > minSwipeDistance) {
                    Debug.Log("right swipe");
                    Change(-1);
                }
            }
        }
    }

    void Change(int direction)
    {
        // Only the first assigned manager receives the step, in the order loadout, extra, chest.
        if (loadoutManager != null) {
            loadoutManager.ChangeObject(direction);
        }
        else if (extraManager != null) {
            extraManager.ChangeObject(direction);
        }
        else if (chestManager != null) {
            chestManager.ChangeObject(direction);
        }
    }
}
