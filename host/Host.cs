// The start: does the Unity player's part. It registers the two scenes, loads "Lobby", runs
// frames and takes one typed line a frame as what the player does on the phone.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Creating a Host resets the static Engine, so a second Host wipes the objects, coroutines and
/// scenes of the first.
/// </summary>
public class Host
{
    /// <summary>
    /// Matches Time.fixedDeltaTime of 0.02, so each frame moves game time on by 1/50 s and
    /// Run(seconds) moves Time.time on by that many seconds.
    /// </summary>
    public const int FramesPerSecond = 50;

    /// <summary>
    /// Command word to the name of the input field it fills; the rest of the line becomes the
    /// field's text.
    /// </summary>
    private static readonly Dictionary<string, string> inputs = new Dictionary<string, string>
    {
        ["name"] = "NameInput", ["create"] = "LobbyNameInput", ["join"] = "LobbyCodeInput", ["talk"] = "TalkInput"
    };

    /// <summary>
    /// Command word to the button it clicks. "create", "join" and "talk" are in both tables, so one
    /// line fills the field and then presses the button.
    /// </summary>
    private static readonly Dictionary<string, string> buttons = new Dictionary<string, string>
    {
        ["create"] = "CreateButton", ["join"] = "JoinButton", ["ready"] = "StartButton", ["back"] = "BackButton",
        ["rules"] = "RulesButton", ["next"] = "NextButton", ["prev"] = "PrevButton", ["play"] = "PlayButton",
        ["replay"] = "ReplayButton", ["bark"] = "BarkButton", ["talk"] = "TalkButton", ["dice"] = "DiceToggle",
        ["flip"] = "FlipButton", ["menu"] = "MenuButton"
    };

    /// <summary>
    /// Set by a "wait S" line to S seconds in frames, truncated: wait 0.5 gives 25, wait 0.03 gives
    /// 1.
    /// </summary>
    public int waitFrames;
    /// <summary>
    /// Becomes true after a "quit" line, once the scripts' OnApplicationQuit handlers and their
    /// queued continuations have run.
    /// </summary>
    public bool quit;

    public Host()
    {
        // Reset comes first because the engine is static: whatever an earlier Host left in it
        // would otherwise stay.
        Engine.Reset();
        Engine.scenes["Lobby"] = Scenes.Lobby;
        // Both scenes are registered before the load, because the load looks its scene up by name
        // at the end of the frame.
        Engine.scenes["Gameplay"] = Scenes.Gameplay;
        SceneManager.LoadScene("Lobby");
        // LoadScene only records the name; the end of this first frame builds Lobby and wakes it,
        // and Start runs in the following frame.
        Frame();
    }

    /// <summary>
    /// One frame; a line, if given, is what the player does in it. A shake lasts that frame.
    /// </summary>
    public void Frame(string line = null)
    {
        // The line runs inside Engine.Frame after FixedUpdate and physics but before Update, under
        // the engine's exception guard, so a bad line is logged and the frame still finishes.
        Engine.Frame(line == null ? null : () => Handle(line));
        // Cleared only after the whole frame, so every Update in it saw the shake.
        Input.acceleration = Vector3.zero;
    }

    public void Run(float seconds)
    {
        // A fractional frame count rounds up: Run(0.03f) compares against about 1.5, so frames 0
        // and 1 run.
        for (int i = 0; i < seconds * FramesPerSecond; i++)
        {
            Frame();
        }
    }

    private void Handle(string line)
    {
        // At most two parts: "talk hello there" gives the word "talk" and the rest "hello there"
        // with its spaces kept; with no rest it is "".
        string[] words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        if (inputs.TryGetValue(words[0], out string field))
        {
            // If the field is not on screen the whole line stops here, so a paired button is not
            // clicked either.
            GameObject input = OnScreen(field);
            if (input == null)
            {
                return;
            }
            input.GetComponent<TMP_InputField>().text = rest;
            AudioManager.Instance.PlayUITypeSound();
        }
        // Button lines return at once; lines that only fill a field, such as "name", fall through
        // to the switch.
        if (buttons.TryGetValue(words[0], out string button))
        {
            OnScreen(button)?.GetComponent<Button>().onClick.Invoke();
            return;
        }
        // Parses the rest's space-separated word at that index with the invariant culture, so
        // "0.5" reads the same in every locale; a missing or non-numeric word throws, which the
        // engine logs.
        float Number(int index) => float.Parse(rest.Split(' ')[index], CultureInfo.InvariantCulture);
        switch (words[0])
        {
            case "name":
                // Already filled above; this case only keeps "name" from printing the help text.
                break;
            case "mode":
                // The number is truncated to an option index: "mode 1.9" selects option 1.
                OnScreen("GameModeDropdown")?.GetComponent<TMP_Dropdown>().value = (int)Number(0);
                break;
            case "volume":
                AudioManager.Instance.SetBackgroundMusicVolume(Number(0));
                break;
            case "fade":
                AudioManager.Instance.StopBackgroundMusicWithFadeOut(Number(0));
                break;
            case "shake":
                Input.acceleration = new Vector3(Number(0), Number(1), 0f);
                break;
            case "look":
                Console.Write(Look());
                break;
            case "wait":
                waitFrames = (int)(Number(0) * FramesPerSecond);
                break;
            case "quit":
                Engine.Quit();
                quit = true;
                break;
            default:
                Console.WriteLine("lines: name TEXT, create TEXT, join CODE, mode N, ready, back, rules, next, prev, play, replay, "
                    + "volume V, fade S, bark, talk TEXT, shake X Y, dice, flip, menu, look, wait S, quit");
                break;
        }
    }

    /// <summary>
    /// GameObject.Find sees only active objects, so anything under a hidden panel counts as not on
    /// the screen.
    /// </summary>
    private static GameObject OnScreen(string name)
    {
        GameObject found = GameObject.Find(name);
        if (found == null)
        {
            Console.WriteLine(name + " is not on the screen");
        }
        return found;
    }

    /// <summary>
    /// The screen: each active object by its path, with what it shows.
    /// </summary>
    public string Look()
    {
        StringBuilder screen = new StringBuilder();
        // Root objects in the order they were created, each walked depth first.
        foreach (GameObject root in Engine.objects.Where(g => g.transform.parent == null).ToArray())
        {
            Describe(root, "", screen);
        }
        return screen.ToString();
    }

    private static void Describe(GameObject g, string path, StringBuilder screen)
    {
        // An inactive object hides itself and its whole subtree, even children whose own flag is
        // active.
        if (!g.activeSelf)
        {
            return;
        }
        // Paths join names with slashes, e.g. "Canvas/MainMenu/NameInput".
        path += g.name;
        screen.Append(path);
        foreach (Component c in g.components)
        {
            // Each component adds one fragment from the first arm its type matches; other
            // components, such as Transform, add nothing.
            screen.Append(c switch
            {
                TMP_Text text => " \"" + text.text + "\"",
                TMP_InputField input => " [" + input.text + "]",
                TMP_Dropdown d => " {" + string.Join(", ", d.options.Select((o, i) => (i == d.value ? ">" : "") + o.text)) + "}",
                Image image => " sprite " + image.sprite?.name,
                Renderer renderer => renderer.enabled ? " shown" : " hidden",
                Rigidbody2D body => string.Format(CultureInfo.InvariantCulture, " at ({0:0.00}, {1:0.00})", body.transform.position.x, body.transform.position.y),
                Animator animator => " face " + animator.values.GetValueOrDefault("DiceSide"),
                AudioSource s => string.Format(CultureInfo.InvariantCulture, " [audio {0} {1}{2} volume {3:0.00}]", s.clip?.name ?? "-",
                    s.isPlaying ? "playing" : s.paused ? "paused" : "stopped", s.loop ? " loop" : "", s.volume),
                _ => ""
            });
        }
        screen.AppendLine();
        foreach (Transform child in g.transform.children)
        {
            Describe(child.gameObject, path + "/", screen);
        }
    }
}
