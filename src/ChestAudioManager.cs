/*
 * Plays one of three assigned audio sources on request: the fall, open or reward sound of a chest.
 */
using UnityEngine;

public class ChestAudioManager : MonoBehaviour
{
    public AudioSource open;
    public AudioSource reward;
    public AudioSource fall;

    public void PlayFallSound()
    {
        fall.Play();
    }

    public void PlayOpenSound()
    {
        open.Play();
    }

    public void PlayRewardSound()
    {
       reward.Play();
    }
}
