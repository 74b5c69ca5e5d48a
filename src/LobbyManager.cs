/*
 * Keeps one persistent instance that creates or joins a private lobby by code and keeps it in sync
 * from Update: the creator pings it every 15 seconds, and every member re-fetches it every 1.1
 * seconds, replacing the joinedLobby snapshot that the other methods read. Each player carries a
 * name, a ready flag and a start flag as member-visible strings. Once every player is ready, the
 * host writes the selected game mode to lobby data and sets its own start flag. Clients spot that
 * flag while polling and set theirs, and each player loads the Gameplay scene 3 seconds later.
 */
using System;
using System.Threading.Tasks;
using TMPro;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class LobbyManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later duplicate destroys its own game object, so this
    /// one survives scene loads.
    /// </summary>
    public static LobbyManager Instance { get; private set; }

    [SerializeField] private TMP_Text lobbyCodeText;

    /// <summary>
    /// Raised from polling only when the ordered list of player IDs changes, and it passes a copy
    /// of the polled list; ready-flag changes alone never raise it.
    /// </summary>
    public event Action<List<Player>> PlayersUpdated;
    public event Action ReadyButtonPressed;

    /// <summary>
    /// The ready and start values are stored as the strings "True" or "False" and compared as
    /// strings, so any other spelling counts as not set.
    /// </summary>
    private const string KEY_PLAYER_NAME = "PlayerName";
    private const string KEY_IS_READY = "IsReady";
    private const string KEY_START_GAME = "GameStarted";

    private int currentPlayerCount;
    /// <summary>
    /// Set only on the instance that created the lobby; heartbeats, host ready handling and
    /// HasGameStarted use its presence to tell the host apart.
    /// </summary>
    private Lobby hostLobby;

    private bool isHost = false;

    private bool gameStarted;
    private bool isUpdatingPlayerData = false;

    [SerializeField] private List<GameModesDataAsset> gameModesList = new List<GameModesDataAsset>();

    /// <summary>
    /// Each poll replaces this snapshot, so player lookups, the host ID and lobby data can lag the
    /// service by up to one poll interval.
    /// </summary>
    private Lobby joinedLobby;
    public List<GameModesDataAsset> GameModesList => gameModesList;

    public bool IsHost => isHost;

    private List<Player> currentPlayerList = new List<Player>();
    /// <summary>
    /// Both timers start at zero, so the first heartbeat and the first poll run on the first frame
    /// a lobby is held.
    /// </summary>
    private float heartbeatTimer;
    private float lobbyUpdateTimer;

    [SerializeField] private GameObject lobbyPanel;
    [SerializeField] private GameObject lobbyListPanel;

    [SerializeField] private TMP_InputField nameInput;
    [SerializeField] private TMP_Dropdown gameModeSelector;

    /// <summary>
    /// Holds a single callback; each SetLeaveLobbyCallback call replaces the previous one.
    /// </summary>
    private Action leaveLobbyCallback;

    public Lobby JoinedLobby => joinedLobby;

    private void Awake()
    {
        // If an instance already exists and it's not this, destroy this gameObject
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this; // Set the singleton instance
            DontDestroyOnLoad(gameObject); // Persist the instance across screnes
        }
    }

    private void Update()
    {
        HandleLobbyHeartbeat();
        HandleLobbyPollForUpdates();
    }

    private async void OnApplicationQuit()
    {
        if (joinedLobby != null)
        {
            await LeaveLobby();
        }
    }
    #region CRUD operations
    private async void HandleLobbyHeartbeat()
    {
        if (hostLobby != null)
        {
            heartbeatTimer -= Time.deltaTime;
            if (heartbeatTimer <= 0f)
            {
                // The timer is reset before the await, so frames that run while the ping is in
                // flight send no second ping.
                var heartbeatTimerMax = 15f;
                heartbeatTimer = heartbeatTimerMax;
                await LobbyService.Instance.SendHeartbeatPingAsync(hostLobby.Id);
                // For the host this logs the latest polled snapshot, which polling keeps
                // replacing, unless the host left while the ping was in flight.
                if (joinedLobby != null)
                {
                    LogPlayers(joinedLobby);
                }
            }
        }
    }

    public async void CreateLobby(string lobbyName, int maxPlayers)
    {
        // Set before GetPlayer so the creator starts with a ready flag of "True"; it is reset on
        // failure so a later join acts as a client.
        isHost = true;
        CreateLobbyOptions options = new CreateLobbyOptions
        {
            IsPrivate = true,
            Player = GetPlayer()
        };

        try
        {
            Lobby lobby = await Unity.Services.Lobbies.Lobbies.Instance.CreateLobbyAsync(lobbyName, maxPlayers, options);
            // Both fields point at the same object until the first poll replaces joinedLobby;
            // hostLobby then only marks hosting and supplies the heartbeat ID.
            hostLobby = lobby;
            joinedLobby = lobby;
            Debug.Log("Lobby created!");
            lobbyPanel.SetActive(false);
            lobbyListPanel.SetActive(true);
            lobbyCodeText.text = lobby.LobbyCode;
        }
        catch (LobbyServiceException e)
        {
            isHost = false;
            Debug.LogError("Error creating lobby: " + e.Message);
        }
    }

    public async void JoinLobby(string lobbyCode)
    {
        try
        {
            // A joining player is not marked host, so GetPlayer gives it a ready flag of "False".
            JoinLobbyByCodeOptions options = new JoinLobbyByCodeOptions
            {
                Player = GetPlayer()
            };

            Lobby lobby = await Unity.Services.Lobbies.Lobbies.Instance.JoinLobbyByCodeAsync(lobbyCode, options);
            joinedLobby = lobby;
            Debug.Log("Joined lobby!");
            lobbyPanel.SetActive(false);
            lobbyListPanel.SetActive(true);
            lobbyCodeText.text = lobby.LobbyCode;
        }
        catch (LobbyServiceException e)
        {
            Debug.LogError("Error joining lobby: " + e.Message);
        }
    }

    public async void DoLeaveLobby()
    {
        await LeaveLobby();
    }
    private async Task LeaveLobby()
    {
        try
        {
            if (joinedLobby != null)
            {
                string playerId = AuthenticationService.Instance.PlayerId;
                // Local state is cleared only after the removal call returns; if it throws, the
                // lobby is still held and polling goes on.
                await LobbyService.Instance.RemovePlayerAsync(joinedLobby.Id, playerId);
                joinedLobby = null;

                if (hostLobby != null)
                {
                    hostLobby = null;
                    isHost = false;
                }

                // Runs after the fields are cleared, so the callback sees no joined lobby.
                leaveLobbyCallback?.Invoke();
            }
        }
        catch (LobbyServiceException e)
        {
            Debug.Log(e);
        }
    }
    #endregion
    #region logic
    public void SetLeaveLobbyCallback(Action callback)
    {
        leaveLobbyCallback = callback;
    }

    private Player GetPlayer()
    {
        // Every player starts with the start flag at "False", because SetPlayerData only changes
        // keys that already exist.
        string value = isHost ? "True" : "False";
        return new Player
        {
            Data = new Dictionary<string, PlayerDataObject>
            {
                {KEY_PLAYER_NAME, new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, nameInput.text)},
                {KEY_IS_READY, new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, value)},
                {KEY_START_GAME, new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, "False")}
            }
        };
    }

    private void LogPlayers(Lobby lobby)
    {
        foreach (Player player in lobby.Players)
        {
            Debug.Log(player.Data[KEY_PLAYER_NAME].Value + " , " + " Ready: " + player.Data[KEY_IS_READY].Value + " , GameStarted: " + player.Data[KEY_START_GAME].Value);
        }
    }

    private async void HandleLobbyPollForUpdates()
    {
        if (joinedLobby != null)
        {
            lobbyUpdateTimer -= Time.deltaTime;
            if (lobbyUpdateTimer <= 0f)
            {
                float lobbyUpdateTimerMax = 1.1f;
                lobbyUpdateTimer = lobbyUpdateTimerMax;

                Lobby lobby = await LobbyService.Instance.GetLobbyAsync(joinedLobby.Id);
                // A player who left while the request was in flight stays out of the lobby.
                if (joinedLobby == null)
                {
                    return;
                }
                joinedLobby = lobby;

                if (!IsPlayerListEqual(joinedLobby.Players, currentPlayerList))
                {
                    // A copy is stored, so the next comparison is made against what listeners were
                    // given and not against a replaced snapshot's list.
                    currentPlayerList = joinedLobby.Players.ToList();
                    PlayersUpdated?.Invoke(currentPlayerList);
                }

                if (HasGameStarted())
                {
                    StartGame();
                }
            }
        }
    }

    private bool HasGameStarted()
    {
        // Returns true only for a client that has not started yet and sees the host player's start
        // flag as "True"; the host always gets false and starts from TogglePlayerReadyStatus
        // instead.
        if (!gameStarted)
        {
            if (hostLobby == null)
            {
                string hostPlayerId = joinedLobby.HostId;
                Player hostPlayer = joinedLobby.Players.FirstOrDefault(p => p.Id == hostPlayerId);
                if (hostPlayer != null)
                {
                    if (hostPlayer.Data.ContainsKey(KEY_START_GAME))
                    {
                        if (hostPlayer.Data[KEY_START_GAME].Value == "True")
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Compares by ID in order: [A, B] against [A, B] counts as equal even if B changed its ready
    /// flag, [B, A] against [A, B] does not, and a different count returns false at once.
    /// </summary>
    private bool IsPlayerListEqual(List<Player> list1, List<Player> list2)
    {
        if (list1.Count != list2.Count)
        {
            return false;
        }
        for (int i = 0; i < list1.Count; i++)
        {
            if (list1[i].Id != list2[i].Id)
            {
                return false;
            }
        }
        return true;
    }

    public async void TogglePlayerReadyStatus()
    {
        try
        {
            if (hostLobby != null)
            {
                // The host's own flag is "True" from creation, so this waits only on the other
                // members, as seen in the last poll.
                if (ArePlayersReady())
                {
                    ReadyButtonPressed?.Invoke();
                    StartGame();
                }
            }
            else if (joinedLobby != null)
            {
                // A second press finds the value already "True", so SetPlayerData logs its failure
                // message and sends nothing, yet ReadyButtonPressed is still raised.
                await SetPlayerData(KEY_IS_READY, "True");
                ReadyButtonPressed?.Invoke();
            }
        }
        catch (LobbyServiceException e)
        {
            Debug.Log(e);
        }
    }

    private bool ArePlayersReady()
    {
        if (joinedLobby != null)
        {
            foreach (Player player in joinedLobby.Players)
            {
                if (player.Data[KEY_IS_READY].Value != "True")
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only the host writes the mode, before its start flag, so clients reacting to the flag can
    /// read the mode.
    /// </summary>
    private async void StartGame()
    {
        if (isHost)
        {
            // The dropdown option's display text is sent, and GetSelectedGameModeFromLobbyData
            // later returns that text to clients.
            string selectedType = gameModeSelector.options[gameModeSelector.value].text;
            await SetLobbyData("gameMode", selectedType, DataObject.VisibilityOptions.Member);
            Debug.Log("Game mode set...");
        }
        // gameStarted becomes true only when the update is actually sent, which stops
        // HasGameStarted from triggering StartGame again on later polls.
        await SetPlayerData(KEY_START_GAME, "True", onComplete:() =>
        {
            gameStarted = true;
            Debug.Log("Starting the game...");
        });
        // The scene load is scheduled whether or not the flag update was sent.
        StartCoroutine(LoadSceneWithDelay("Gameplay", 3.0f));
    }
    private async Task SetPlayerData(string data, string value, Action onComplete = null)
    {
        string playerId = AuthenticationService.Instance.PlayerId;
        // The local player is looked up in the polled snapshot by its authenticated ID; if it is
        // absent, nothing is sent.
        Player player = joinedLobby.Players.FirstOrDefault(p => p.Id == playerId);

        if (player != null)
        {
            // A request goes out only when the key exists and the value would change, and
            // onComplete runs only after that request.
            if (player.Data.ContainsKey(data) && player.Data[data].Value != value)
            {
                UpdatePlayerOptions options = new UpdatePlayerOptions
                {
                    Data = new Dictionary<string, PlayerDataObject>
                    {
                        {
                            data, new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, value)
                        }
                    }
                };

                await LobbyService.Instance.UpdatePlayerAsync(joinedLobby.Id, playerId, options);
                Debug.Log($"SetPlayerData: Player data '{data}' set to '{value}'");
                onComplete?.Invoke();
            }
            else
            {
                Debug.Log("Error: Failed to set the player data");
            }
        }
        else
        {
            Debug.Log("Error: Player not found");
        }
    }

    private IEnumerator LoadSceneWithDelay(string sceneName, float delay)
    {
        // WaitForSeconds counts scaled time, so the delay stretches or shrinks with
        // Time.timeScale.
        yield return new WaitForSeconds(delay);
        SceneManager.LoadScene(sceneName);
    }

    /// <summary>
    /// Only the given key is sent, with no index option, so it is left unindexed.
    /// </summary>
    private async Task SetLobbyData(string data, string value, DataObject.VisibilityOptions visibility, Action onComplete = null)
    {
        UpdateLobbyOptions options = new UpdateLobbyOptions
        {
            Data = new Dictionary<string, DataObject>
            {
                {
                    data, new DataObject(visibility, value)
                }
            }
        };

        // Uses the snapshot's lobby ID; clients see the change on their next poll.
        await LobbyService.Instance.UpdateLobbyAsync(joinedLobby.Id, options);
        Debug.Log($"SetLobbyData: Lobby data '{data}' set to '{value}'");
        onComplete?.Invoke();
    }

    public string GetSelectedGameModeFromLobbyData()
    {
        if (joinedLobby == null)
        {
            Debug.Log("Error: No lobby joined!");
            return null;
        }

        // Reads the polled snapshot, so a client sees the mode only after a poll that follows the
        // host's write; a missing Data map, a missing key or an empty value all yield null.
        string gameMode = joinedLobby.Data?.GetValueOrDefault("gameMode")?.Value;

        if (!string.IsNullOrEmpty(gameMode))
        {
            Debug.Log("Selected Game Mode: " + gameMode);
            return gameMode;
        }
        else
        {
            Debug.Log("Error: Game mode data not found in lobby.");
            return null;
        }
    }
    #endregion
}
