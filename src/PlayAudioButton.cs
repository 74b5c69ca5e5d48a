/*
 * Button for the shared voiceover, reached through AudioManager.Instance in Start. After each
 * toggle it relabels itself from IsPaused: Play while paused, otherwise Pause.
 */
using UnityEngine;
using TMPro;

public class PlayAudioButton : MonoBehaviour
{
    private AudioManager audioManager;
    private TMP_Text buttonText;

    void Start()
    {
        audioManager = AudioManager.Instance;
        buttonText = GetComponentInChildren<TMP_Text>();
    }

    public void OnButtonClick()
    {
        audioManager.PlayPauseAudio();

        if (audioManager.IsPaused)
        {
           buttonText.text = "Play";
        }
        else
        {
            buttonText.text = "Pause";
        }
    }

    public void OnReplayButtonClick()
    {
        audioManager.ReplayAudio();
        buttonText.text = "Pause";
    }
}
