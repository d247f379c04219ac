/*
 * Drives a record button on top of the Everyplay plugin: toggling starts or stops recording and
 * swaps the icon sprite, blink animation and localized label between the record and stop states.
 * Awake subscribes to the plugin's ready and stopped events and restores the stop look if a
 * recording is already running. OnDestroy removes both handlers. When recording stops, the sharing
 * modal opens and the object for replaying the latest record is shown.
 */
using SimpleLocalization;
using UnityEngine;
using UnityEngine.UI;

public class EveryplayManager : MonoBehaviour
{
    public GameObject everyplay;
    public GameObject showLatestRecord;

    public GameObject recordIcon;
    public Text recordText;
    public Sprite[] recordState; // 0 - start, 1 - stop

    public void OnReadyForRecording(bool enabled)
    {
        // Only a true signal shows the container; a false one leaves it as it was.
        if (enabled)
        {
            everyplay.SetActive(true);    
        }
    }

    public void OnRecordingStopped()
    {
        Everyplay.ShowSharingModal();
        recordIcon.GetComponent<Image>().sprite = recordState[0];
        recordIcon.GetComponent<Animation>().enabled = false;
        recordText.text = I18n.Get("dialog.everyplay.record");
        showLatestRecord.SetActive(true);
    }

    public void ActionRecord()
    {
        // The stop branch resets the button itself before calling StopRecording.
        // OnRecordingStopped applies the same reset when the plugin raises RecordingStopped.
        if (Everyplay.IsRecording())
        {
            recordIcon.GetComponent<Image>().sprite = recordState[0];
            recordIcon.GetComponent<Animation>().enabled = false;
            recordText.text = I18n.Get("dialog.everyplay.record");
            showLatestRecord.SetActive(true);
            Everyplay.StopRecording();
        }
        else
        {
            Everyplay.SetMetadata("mode", "Loadout");
            Everyplay.SetMetadata("map",  "Menu");
            recordIcon.GetComponent<Image>().sprite = recordState[1];
            recordIcon.GetComponent<Animation>().enabled = true;
            recordText.text = I18n.Get("dialog.everyplay.stop");
            Everyplay.StartRecording();
        }
    }

    public void ShowLastRecordind()
    {
        Everyplay.PlayLastRecording();
    }

    public void ShowEveryplay()
    {
        Everyplay.Show();
    }

    void Awake()
    {
        Everyplay.ReadyForRecording += OnReadyForRecording;
        Everyplay.RecordingStopped += OnRecordingStopped;

        Everyplay.SetMotionFactor(3);

        // Covers an object created while a recording is already running, so the button opens in
        // its stop state.
        if(Everyplay.IsRecording())
        {
            recordIcon.GetComponent<Image>().sprite = recordState[1];
            recordIcon.GetComponent<Animation>().enabled = true;
            recordText.text = I18n.Get("dialog.everyplay.stop");
        }
    }

    void OnDestroy()
    {
        Everyplay.ReadyForRecording -= OnReadyForRecording;
        Everyplay.RecordingStopped -= OnRecordingStopped;
    }
}
