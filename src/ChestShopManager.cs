/*
 * Chest carousel in which each child of objectParent is one chest, and the child's GameObject name
 * is the chest ID. The index field picks the focused chest. ChangeObject moves index by dir and
 * sets new target scales and a new parent position, and Update eases the parent and the two
 * affected children toward those targets each frame. The name label and open button reflect the
 * focused chest's stored count, while details and opening are handed to ChestDetails and
 * ChestOpening.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChestShopManager : MonoBehaviour
{
    public GameObject objectParent;
    public ChestOpening chestOpening;

    [Header("UI Objects")]
    public Text tvName;
    public Text tvRarity;
    public GameObject bOpen;

    [Header("Dialogs")]
    public ChestDetails chestDetails;

    private Vector3 parentPosition;
    private GameObject focusObject, pastObject;
    private int index, maxIndex;
    private float focusScale, pastScale, nextChange;

    private float positionRate = 4.0f;
    private float scaleRate = 0.5f;

    private void Start()
    {
        parentPosition = objectParent.transform.position;
        // Start records the resting position and the last valid index, so ChangeObject depends on
        // Start having run.
        maxIndex = objectParent.transform.childCount - 1;
    }

    private void OnEnable()
    {
        UpdateUI();
    }

    private void Update()
    {
        // The parent slides toward its target position at 25 units per second.
        objectParent.transform.position = Vector3.MoveTowards(objectParent.transform.position, parentPosition, 25.0f * Time.deltaTime);

        // Scales only animate once the first switch has set both objects.
        if (focusObject != null && pastObject != null)
        {
            focusObject.transform.localScale = Vector3.MoveTowards(focusObject.transform.localScale, new Vector3(focusScale, focusScale, focusScale), 15.0f * Time.deltaTime);
            pastObject.transform.localScale = Vector3.MoveTowards(pastObject.transform.localScale, new Vector3(pastScale, pastScale, pastScale), 15.0f * Time.deltaTime);
        }
    }

    public void ChangeObject(int dir)
    {
        // Calls within 0.2 s of the last accepted one are ignored, and the timer resets even when
        // the move is out of range.
        if (Time.time < nextChange) {
            return;
        }
        nextChange = Time.time + 0.2f;

        if ((index + dir < 0) || (index + dir > maxIndex))
        {
            return;
        }

        pastObject = ItemChild();
        // Targets come from each item's scale at the moment of switching: an item at 1.0 grows
        // toward 1.5, while the one leaving at 1.5 shrinks toward 1.0.
        pastScale = pastObject.transform.localScale.x - scaleRate;

        index += dir;
        focusObject = ItemChild();
        focusScale = focusObject.transform.localScale.x + scaleRate;

        // One step moves the parent's target 4 units along z, opposite to dir.
        parentPosition -= new Vector3(0, 0, dir * positionRate);

        // Rebinding before disabling resets the leaving chest's animation, so only the focused
        // chest animates.
        pastObject.GetComponent<Animator>().Rebind();
        pastObject.GetComponent<Animator>().enabled = false;
        
        focusObject.GetComponent<Animator>().enabled = true;

        UpdateUI();
    }

    public void UpdateUI()
    {
        try
        {
            tvName.text = ObjectNames.Get(ChestID());
            ButtonText(bOpen).text = SimpleLocalization.I18n.Get("button.open", ChestCount());

            if (ChestCount() > 0)
            {
                ButtonImage(bOpen).color = new Color32(105, 190, 55, 255);
            }
            else
            {
                ButtonImage(bOpen).color = new Color32(0, 0, 0, 90);
            }
        } catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    public void ShowChestDetails()
    {
        chestDetails.Show(ChestID());
    }

    public void OpenChest()
    {
        if (ChestCount() > 0)
        {
            chestOpening.OpenChest(ChestID());
        }
    }

    private int ChestCount()
    {
        return PlayerPrefs.GetInt("ACCOUNT_" + ChestID());
    }

    private string ChestID()
    {
        // The child's name serves as the chest ID for stats, PlayerPrefs keys and display names.
        return objectParent.transform.GetChild(index).gameObject.name;
    }

    private GameObject ItemChild()
    {
        return objectParent.transform.GetChild(index).gameObject;
    }

    private Text ButtonText(GameObject parent)
    {
        return parent.transform.GetChild(1).GetComponent<Text>();
    }

    private Image ButtonImage(GameObject parent)
    {
        return parent.transform.GetComponent<Image>();
    }

}
