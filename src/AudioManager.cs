using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    Dictionary<string, AudioSource> clips;

    void Awake()
    {
        clips = new Dictionary<string, AudioSource>();
    }

    /// <summary>
    /// One AudioSource per clip name, created on first play and then reused. Replaying restarts it,
    /// and clips sharing a name share the first clip's source.
    /// </summary>
    public void PlayClip(AudioClip clip)
    {
        AudioSource source;
        if (!clips.ContainsKey(clip.name))
        {
            source = gameObject.AddComponent<AudioSource>();
            source.clip = clip;
            source.playOnAwake = false;
            clips.Add(clip.name, source);
        }
        else source = clips[clip.name];

        source.Play();
    }
}
