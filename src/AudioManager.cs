using UnityEngine;

/// <summary>
/// Persistent audio singleton: survives scene loads and owns one AudioSource per sound category so
/// UI clicks never cut off music or voiceover.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    [Header("Audio Clips")]
    [SerializeField] private AudioClip uiClickSound;
    [SerializeField] private AudioClip uiTypeSound;
    [SerializeField] private AudioClip backgroundMusic;
    [SerializeField] private AudioClip voiceoverClip;
    private bool isPaused = false;

    private bool isPlaying = false;


    private AudioSource uiClickAudioSource;
    private AudioSource uiTypeAudioSource;
    private AudioSource backgroundMusicAudioSource;
    private AudioSource voiceoverSource;

    public bool IsPaused => isPaused; 

    public bool IsPlaying => isPlaying;
    

    private void Awake() 
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            // Destroy only takes effect at end of frame, so a duplicate stops here, before it adds
            // sources and starts a second copy of the music.
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);

        uiClickAudioSource = gameObject.AddComponent<AudioSource>();
        uiTypeAudioSource = gameObject.AddComponent<AudioSource>();
        backgroundMusicAudioSource = gameObject.AddComponent<AudioSource>();
        voiceoverSource = gameObject.AddComponent<AudioSource>();

        voiceoverSource.clip = voiceoverClip;


        backgroundMusicAudioSource.loop = true;
        backgroundMusicAudioSource.clip = backgroundMusic;
        backgroundMusicAudioSource.volume = 0.5f;
        // Music starts as soon as the manager wakes.
        PlayBackgroundMusic();
    }

    public void PlayUIClickSound()
    {
        uiClickAudioSource.PlayOneShot(uiClickSound);
    }

    public void PlayUITypeSound()
    {
        uiTypeAudioSource.PlayOneShot(uiTypeSound);
    }

    public void PlayBackgroundMusic()
    {
        backgroundMusicAudioSource.Play();
    }

    public void StopBackgroundMusicWithFadeOut(float fadeOutDuration)
    {
        StartCoroutine(FadeOutBackgroundMusic(fadeOutDuration));
    }

    /// <summary>
    /// Linear fade from the current volume to zero over fadeOutDuration seconds, one step per
    /// frame. With volume 0.5 and duration 2, the volume is 0.25 after one second.
    /// </summary>
    private System.Collections.IEnumerator FadeOutBackgroundMusic(float fadeOutDuration)
    {
        float startVolume = backgroundMusicAudioSource.volume;
        float startTime = Time.time;

        while (Time.time < startTime + fadeOutDuration)
        {
            float timeElapsed = Time.time - startTime;
            float newVolume = Mathf.Lerp(startVolume, 0f, timeElapsed / fadeOutDuration);
            backgroundMusicAudioSource.volume = newVolume;
            yield return null;
        }

        backgroundMusicAudioSource.Stop();
        // Restoring the volume after stopping means a later PlayBackgroundMusic starts at the
        // pre-fade level, not silent.
        backgroundMusicAudioSource.volume = startVolume; // Reset volume for next play
    }

    public void SetBackgroundMusicVolume(float volume)
    {
        backgroundMusicAudioSource.volume = volume;
    }

    /// <summary>
    /// Three-state toggle: playing goes to paused, paused resumes, and idle starts from the
    /// beginning. Playing is read from the source, so a clip that ended by itself starts again.
    /// </summary>
    public void PlayPauseAudio()
    {
        if (voiceoverSource.isPlaying)
        {
            voiceoverSource.Pause();
            isPaused = true;
            isPlaying = false;
        }
        else if (isPaused)
        {
            voiceoverSource.UnPause();
            isPaused = false;
            isPlaying = true;
        }
        else
        {
            voiceoverSource.Play();
            isPlaying = true;
        }
        
    }

    public void ReplayAudio()
    {
        voiceoverSource.Stop();
        voiceoverSource.Play();
        isPaused = false;
        isPlaying = true;
    }
}
