// Stand-in for the Everyplay screen-recording SDK: recording is ready from the start; it keeps the
// recording state, metadata and counts of what was recorded and shown, prints a line for each window
// it shows, and raises RecordingStopped when a recording stops.
using System;
using System.Collections.Generic;

public static class Everyplay
{
    public static Dictionary<string, object> Metadata = new Dictionary<string, object>();
    public static int MotionFactor;
    /// <summary>Finished recordings.</summary>
    public static int RecordingCount;
    public static int SharingModalCount;
    public static int PlaybackCount;
    public static int ShowCount;

    private static bool recording;

    /// <summary>
    /// Recording is ready from the start, so each handler is told at once.
    /// </summary>
    public static event Action<bool> ReadyForRecording
    {
        add { value?.Invoke(true); }
        remove { }
    }

    public static event Action RecordingStopped;

    public static bool IsRecording()
    {
        return recording;
    }

    public static void StartRecording()
    {
        recording = true;
    }

    public static void StopRecording()
    {
        if (!recording)
        {
            return;
        }
        recording = false;
        RecordingCount++;
        RecordingStopped?.Invoke();
    }

    public static void SetMetadata(string key, object value)
    {
        Metadata[key] = value;
    }

    public static void SetMotionFactor(int factor)
    {
        MotionFactor = factor;
    }

    public static void ShowSharingModal()
    {
        SharingModalCount++;
        Console.WriteLine("Everyplay: sharing window");
    }

    /// <summary>
    /// Plays the last recording; does nothing before the first one.
    /// </summary>
    public static void PlayLastRecording()
    {
        if (RecordingCount > 0)
        {
            PlaybackCount++;
            Console.WriteLine("Everyplay: playing the last recording");
        }
    }

    public static void Show()
    {
        ShowCount++;
        Console.WriteLine("Everyplay: recordings window");
    }
}
