// The two scenes as the Unity editor would have saved them: objects, their components with
// serialized fields set, the button wiring, and the data that ships with them in its plainest
// form (blank placeholder sprites and clips).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrileVo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Built while the engine's building flag is set, so no Awake runs until the whole scene exists
    /// and every serialized field below is set; the engine then wakes the active objects.
    /// </summary>
    public static void Lobby()
    {
        // Initialization is created first, so its script comes first in every frame's Start and
        // Update passes, which follow creation order.
        new GameObject("Services").AddComponent<Initialization>();
        // The voiceover clip is 20 s long; the others keep length 0, so played without loop they
        // report isPlaying false right after Play.
        Add<AudioManager>(new GameObject("AudioManager"), "uiClickSound", Clip("click"), "uiTypeSound", Clip("typing"),
            "backgroundMusic", Clip("music"), "voiceoverClip", Clip("voiceover", 20f));
        LobbyManager lobbyManager = new GameObject("LobbyManager").AddComponent<LobbyManager>();
        // Templates stays inactive, so its PlayerRow is neither found by GameObject.Find nor
        // woken; a copy made with Instantiate under an active parent becomes active, since
        // PlayerRow's own flag is set.
        GameObject templates = Child("Templates", null, false);
        Text("Name", Child("PlayerRow", templates), "");
        // One NPC object carries both dialogue components; the Bark and Talk buttons each hold one
        // of them.
        GameObject npc = new GameObject("NPC");
        GameObject canvas = new GameObject("Canvas");

        GameObject menu = Child("MainMenu", canvas);
        TMP_InputField nameInput = Field("NameInput", menu);
        LobbyButton lobbyButton = Add<LobbyButton>(Child("LobbyButton", menu),
            "lobbyNameInput", Field("LobbyNameInput", menu), "lobbyCodeInput", Field("LobbyCodeInput", menu));
        // Create and Join press the same LobbyButton, differing only in the mode set first.
        MakeButton("CreateButton", menu, "Create", () =>
        {
            lobbyButton.SetCreateMode(true);
            lobbyButton.OnButtonPressed();
        });
        MakeButton("JoinButton", menu, "Join", () =>
        {
            lobbyButton.SetCreateMode(false);
            lobbyButton.OnButtonPressed();
        });
        // Made with no action so the component can be added first; its own click handler is then
        // added, after the click sound.
        PlayAudioButton voiceover = MakeButton("PlayButton", menu, "Play", null).gameObject.AddComponent<PlayAudioButton>();
        voiceover.GetComponent<Button>().onClick.AddListener(voiceover.OnButtonClick);
        // Replay shares the PlayAudioButton that sits on PlayButton.
        MakeButton("ReplayButton", menu, "Replay", voiceover.OnReplayButtonClick);
        InteractButton bark = MakeButton("BarkButton", menu, "Bark", null).gameObject.AddComponent<InteractButton>();
        bark.Dialogue = npc.AddComponent<BarkAIDialogue>();
        bark.GetComponent<Button>().onClick.AddListener(bark.Talk);
        TalkButton talk = MakeButton("TalkButton", menu, "Talk", null).gameObject.AddComponent<TalkButton>();
        talk.Input = Field("TalkInput", menu);
        talk.Dialogue = npc.AddComponent<InteractiveAIDialogue>();
        talk.GetComponent<Button>().onClick.AddListener(talk.Talk);

        // The lobby list panel starts hidden; scripts on it and below it are not woken until it is
        // activated, since waking needs activeInHierarchy.
        GameObject panel = Child("LobbyListPanel", canvas, false);
        TMP_Text lobbyCode = Text("LobbyCode", panel, "");
        GameObject playerList = Child("PlayerList", panel);
        TMP_Dropdown modes = Child("GameModeDropdown", panel).AddComponent<TMP_Dropdown>();
        TMP_Text countdown = Text("Countdown", panel, "", false);
        Button start = MakeButton("StartButton", panel, "Ready", lobbyManager.TogglePlayerReadyStatus);
        Button back = MakeButton("BackButton", panel, "Back", lobbyManager.DoLeaveLobby);

        // Rules starts hidden, with only Page1 active among its pages.
        GameObject rules = Child("Rules", canvas, false);
        List<TMP_Text> pages = new List<TMP_Text>
        {
            Text("Page1", rules, "Create a lobby or join one by its code. The host picks a game mode and starts once everyone is ready."),
            Text("Page2", rules, "Everyone gets a secret role card: one Thief and Guards for the rest; the Jester mode adds a Jester.", false),
            Text("Page3", rules, "Shake your phone to roll the die; when it rests, your card shows. Flip it to hide your role.", false)
        };
        // PlayerLobbyUI sits on the hidden panel, so it stays un-awoken until the panel shows; it
        // is made before the page buttons because their actions are bound to its methods.
        PlayerLobbyUI lobbyUI = panel.AddComponent<PlayerLobbyUI>();
        Button next = MakeButton("NextButton", rules, "Next", lobbyUI.ShowNextPage);
        Button previous = MakeButton("PrevButton", rules, "Back", lobbyUI.ShowPreviousPage);
        // Made after Rules exists, since its action captures both menu and rules.
        MakeButton("RulesButton", menu, "How to play", () =>
        {
            menu.SetActive(false);
            rules.SetActive(true);
        });

        // children[0] is PlayerRow, the only child of Templates, handed over as the row template.
        Set(lobbyUI, "playerListPanel", playerList.transform, "playerUIPrefab", templates.transform.children[0].gameObject,
            "gameModeSelector", modes, "countdownText", countdown, "StartButton", start, "BackButton", back, "pages", pages,
            "navigateForwardButton", next, "navigateBackButton", previous, "mainMenuObjects", new[] { menu }, "rulesObject", rules);
        Set(lobbyManager, "lobbyCodeText", lobbyCode, "lobbyPanel", menu, "lobbyListPanel", panel, "nameInput", nameInput,
            "gameModeSelector", modes, "gameModesList", new List<GameModesDataAsset>
            {
                new GameModesDataAsset { name = "Classic", gameMode = "Classic", description = "One Thief, the rest Guards." },
                new GameModesDataAsset { name = "Jester", gameMode = "Jester", description = "Adds a Jester." }
            });
        // On leaving, the list panel hides and the main menu shows again.
        lobbyManager.SetLeaveLobbyCallback(() =>
        {
            panel.SetActive(false);
            menu.SetActive(true);
        });
    }

    public static void Gameplay()
    {
        // A portrait camera: orthographicSize 5 is half the height, so the view is 10 units tall
        // and 10 × 9/16 = 5.625 wide.
        Add<Camera>(new GameObject("Main Camera"), "aspect", 9f / 16f, "orthographicSize", 5f);
        // The dice template sits under the inactive Templates root, so its Rigidbody2D is not
        // stepped until a copy exists.
        GameObject dice = Child("Dice", Child("Templates", null, false));
        dice.AddComponent<Rigidbody2D>();
        dice.AddComponent<Animator>();
        dice.AddComponent<Renderer>();
        List<Sprite> thief = Sprites("Thief", 1);
        List<Sprite> guards = Sprites("Guard", 3);
        List<Sprite> jester = Sprites("Jester", 1);
        // ToList gives each full list its own list holding the same sprites, so removing from a
        // deal list leaves the full list whole; the Jester sprites fill the cultist fields.
        CardDealer dealer = Add<CardDealer>(new GameObject("CardDealer"),
            "thiefCardsList", thief.ToList(), "guardCardsList", guards.ToList(), "cultistCardList", jester.ToList(),
            "dealThiefCardsList", thief, "dealGuardCardsList", guards, "dealCultistCardList", jester);
        GamePlayManager manager = new GameObject("GamePlayManager").AddComponent<GamePlayManager>();
        // The start position is a bare point object at the origin.
        DiceRollController roller = Add<DiceRollController>(new GameObject("DiceRoller"),
            "diceGameObject", dice, "diceStartPosition", Point("DiceStart", 0f, 0f));
        GamePlayUIManager ui = new GameObject("GamePlayUI").AddComponent<GamePlayUIManager>();

        GameObject canvas = new GameObject("Canvas");
        TMP_Text shake = Text("ShakeText", canvas, "Shake your phone to roll the die!");
        Button toggle = MakeButton("DiceToggle", canvas, "Dice", ui.ToggleDice);
        GameObject card = Child("Card", canvas);
        Image cardImage = Child("CardImage", card).AddComponent<Image>();
        // One frame sprite is both shown by CardFrame and passed to the UI manager as cardFrame.
        Sprite frame = new Sprite { name = "CardFrame" };
        Image cardFrame = Child("CardFrame", card).AddComponent<Image>();
        cardFrame.sprite = frame;
        TMP_Text title = Text("Title", card, "");
        TMP_Text description = Text("Description", card, "");
        MakeButton("FlipButton", card, "Flip", ui.FlipCard);
        MakeButton("MenuButton", canvas, "Main menu", manager.DoBackToMainMenu);

        Set(manager, "cardDealer", dealer, "diceRollController", roller, "gamePlayUIManager", ui, "roleList", new List<PlayerRoleDataAsset>
        {
            new PlayerRoleDataAsset { name = "Thief", role = "Thief", description = "Take the treasure without being caught." },
            new PlayerRoleDataAsset { name = "Guard", role = "Guard", description = "Find the Thief." },
            new PlayerRoleDataAsset { name = "Jester", role = "Jester", description = "Get yourself taken for the Thief." }
        });
        // The target point is 3 units above the start; the card back sprite is on no object, only
        // in the field.
        Set(ui, "cardDealer", dealer, "diceRollController", roller, "Dice", dice, "ToggleButton", toggle.gameObject,
            "shakeText", shake, "targetLocation", Point("DiceTarget", 0f, 3f), "card", card, "cardBack", new Sprite { name = "CardBack" },
            "cardFrame", frame, "cardFrameImage", cardFrame, "cardImage", cardImage, "cardDescription", description, "cardTitle", title);
    }

    /// <summary>
    /// Created active and then set, so an inactive child is still in the engine's list; during a
    /// build, SetActive(true) wakes nothing.
    /// </summary>
    private static GameObject Child(string name, GameObject parent, bool active = true)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent?.transform);
        child.SetActive(active);
        return child;
    }

    /// <summary>
    /// Points are root objects with no component but their Transform.
    /// </summary>
    private static Transform Point(string name, float x, float y)
    {
        Transform point = new GameObject(name).transform;
        point.position = new Vector3(x, y, 0f);
        return point;
    }

    private static TMP_Text Text(string name, GameObject parent, string text, bool active = true)
    {
        TMP_Text label = Child(name, parent, active).AddComponent<TMP_Text>();
        label.text = text;
        return label;
    }

    private static TMP_InputField Field(string name, GameObject parent)
    {
        return Child(name, parent).AddComponent<TMP_InputField>();
    }

    /// <summary>
    /// A button with its label, wired to play the click sound and then do its action, if any.
    /// </summary>
    private static Button MakeButton(string name, GameObject parent, string label, Action action)
    {
        Button button = Child(name, parent).AddComponent<Button>();
        Text("Text", button.gameObject, label);
        // The click sound listener is added first, so it plays before the action; a null action
        // adds nothing to the event here.
        button.onClick.AddListener(() => AudioManager.Instance.PlayUIClickSound());
        button.onClick.AddListener(action);
        return button;
    }

    private static List<Sprite> Sprites(string role, int count)
    {
        // Numbering starts at 1: Sprites("Guard", 3) gives Guard1, Guard2 and Guard3.
        return Enumerable.Range(1, count).Select(i => new Sprite { name = role + i }).ToList();
    }

    private static AudioClip Clip(string name, float length = 0f)
    {
        return new AudioClip { name = name, length = length };
    }

    private static T Add<T>(GameObject owner, params object[] fields) where T : Component, new()
    {
        // The fields are set right after AddComponent; in a scene build, Awake comes later and
        // sees them.
        return Set(owner.AddComponent<T>(), fields);
    }

    /// <summary>
    /// Sets serialized fields by name, as the editor does: pairs of name and value.
    /// </summary>
    private static T Set<T>(T target, params object[] fields)
    {
        // Steps two at a time through name and value; an odd count fails on the missing value with
        // IndexOutOfRangeException.
        for (int i = 0; i < fields.Length; i += 2)
        {
            // Looks the name up on the compile-time type T, public or private, but not a base
            // class's private fields; a name not found gives null and the SetValue call throws
            // NullReferenceException.
            typeof(T).GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SetValue(target, fields[i + 1]);
        }
        return target;
    }
}
