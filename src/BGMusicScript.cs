/*
 * Keeps one background-music player alive across scene loads and, when it starts, matches its
 * playback to the music setting from GameState.gstate.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class BGMusicScript : MonoBehaviour
{
    public static BGMusicScript instance;

    void Awake()
    {
        // The first instance to wake survives scene changes. Any later copy, such as one placed in
        // a scene loaded afterwards, destroys its whole GameObject, so only one AudioSource plays
        // the music.
        if (instance == null)
        {
            DontDestroyOnLoad(this);
            instance = this;
        }
        else if (instance != this)
            Destroy(gameObject);
    }

    // Use this for initialization
    void Start()
    {
        AudioSource audio = GetComponent<AudioSource>();
        if(audio)
        {
            // Start runs once for the surviving object, so this sync does not repeat on later
            // scene loads.
            if(GameState.gstate.IsMusicEnabled())
            {
                if (audio.isPlaying == false)
                    audio.Play();
            }
            else
            {
                if (audio.isPlaying)
                    audio.Stop();
            }
        }
    }

    public void PlayMusic()
    {
        AudioSource audio = GetComponent<AudioSource>();
        if(audio)
            audio.Play();
    }

    public void StopMusic()
    {
        AudioSource audio = GetComponent<AudioSource>();
        if (audio)
            audio.Stop();
    }

    public void PauseMusic()
    {
        AudioSource audio = GetComponent<AudioSource>();
        if (audio)
            audio.Pause();
    }
}
