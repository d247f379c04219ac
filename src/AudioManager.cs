/*
 * Plays each clip through its own AudioSource, which is added to this object on the first request
 * and reused on later calls.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    Dictionary<string, AudioSource> sources;

    void Awake()
    {
        sources = new Dictionary<string, AudioSource>();
    }

    public void PlayClip(AudioClip clip)
    {
        AudioSource source;
        // Lookup is by clip.name, so a different clip that has an already-seen name plays the
        // first clip.
        if (!sources.ContainsKey(clip.name))
        {
            source = gameObject.AddComponent<AudioSource>();
            source.clip = clip;
            source.playOnAwake = false;
            sources.Add(clip.name, source);
        }
        else source = sources[clip.name];

        source.Play();
    }
}
