/*
 * Keeps one sound-effect player alive across scene loads. It plays a clip from the effects array
 * on request, but only while GameState.gstate reports that sound is enabled.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SoundEffectsScript : MonoBehaviour
{
    public static SoundEffectsScript instance;

    /// <summary>
    /// Each Play method reads a fixed index from 0 to 12, so the array needs at least 13 clips.
    /// Reordering it changes which sound each method plays.
    /// </summary>
    public AudioClip[] effects;
    private AudioSource myAudio;

    void Awake()
    {
        // The first instance to wake keeps itself across scene loads, and later copies destroy
        // their GameObject, so callers reach the surviving player through instance.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this);
        }
        else if(instance != this)
            Destroy(gameObject);
    }

    void Start()
    {
        // myAudio is set only here, so the Play methods depend on Start having already run on this
        // object.
        myAudio = GetComponent<AudioSource>();
    }

    public void PlayButtonClickSound()
    {
        // The setting is read on every call, so turning sound off takes effect at the next effect.
        // PlayOneShot lets clips overlap instead of cutting each other off.
        if (GameState.gstate.IsSoundEnabled())
            myAudio.PlayOneShot(effects[2]);
    }

    public void PlayTeleportSound()
    {
        if (GameState.gstate.IsSoundEnabled())
            myAudio.PlayOneShot(effects[6]);
    }

    public void PlayPlayerWonSound()
    {
        if (GameState.gstate.IsSoundEnabled())
            myAudio.PlayOneShot(effects[4]);
    }

    public void PlayPlayerLostSound()
    {
        if (GameState.gstate.IsSoundEnabled())
            myAudio.PlayOneShot(effects[3]);
    }

    public void PlayAchievementEarnedSound()
    {
        if (GameState.gstate.IsSoundEnabled())
            myAudio.PlayOneShot(effects[0]);
    }

    public void PlayButtonSound()
    {
        if (GameState.gstate.IsSoundEnabled())
            myAudio.PlayOneShot(effects[1]);
    }

    public void PlaySwitchSound()
    {
        if (GameState.gstate.IsSoundEnabled())
            myAudio.PlayOneShot(effects[5]);
    }

    public void PlayTrapSound()
    {
        if (GameState.gstate.IsSoundEnabled())
            myAudio.PlayOneShot(effects[7]);
    }

    public void PlayTickSound()
    {
        if (GameState.gstate.IsSoundEnabled())
            myAudio.PlayOneShot(effects[8]);
    }

    public void PlayDisplacerSound()
    {
        if (GameState.gstate.IsSoundEnabled())
            myAudio.PlayOneShot(effects[9]);
    }

    public void PlayBoosterSound()
    {
        if (GameState.gstate.IsSoundEnabled())
            myAudio.PlayOneShot(effects[10]);
    }

    public void PlayUpgraderSound()
    {
        if (GameState.gstate.IsSoundEnabled())
            myAudio.PlayOneShot(effects[11]);
    }

    public void PlayFallingGroundSound()
    {
        if (GameState.gstate.IsSoundEnabled())
            myAudio.PlayOneShot(effects[12]);
    }
}
