/*
 * Lobby screen that keeps one row per lobby player in sync with LobbyManager's PlayersUpdated and
 * fills the game mode dropdown. It labels the ready button Start for the host and Ready otherwise,
 * and runs a visual three-second countdown when ready is pressed. It also pages through the
 * how-to-play texts, returning to the main menu objects when going back from the first page.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.UI;

public class PlayerLobbyUI : MonoBehaviour
{
    [SerializeField] private Transform playerListPanel;
    [SerializeField] private GameObject playerUIPrefab;

    [SerializeField] private TMP_Dropdown gameModeSelector;

    [SerializeField] private TMP_Text countdownText;
    [SerializeField] private Button StartButton;
    [SerializeField] private Button BackButton;

    [SerializeField] private List<TMP_Text> pages;
    private int currentPageIndex = 0;

    [SerializeField] private Button navigateForwardButton;
    [SerializeField] private Button navigateBackButton;

    [SerializeField] private GameObject[] mainMenuObjects;
    [SerializeField] private GameObject rulesObject;



    private Dictionary<string, GameObject> playerUIObjects = new Dictionary<string, GameObject>();


    void Start()
    {
        LobbyManager.Instance.PlayersUpdated += OnPlayersUpdated;
        LobbyManager.Instance.ReadyButtonPressed += OnReadyButtonPressed;
        SetUpDropDown();
        SetUpReadyButton();
    }

    private void AddPlayer(string playerId, string playerName)
    {
        GameObject playerUIObject = Instantiate(playerUIPrefab, playerListPanel);
        playerUIObject.GetComponentInChildren<TMP_Text>().text = playerName;
        playerUIObjects[playerId] = playerUIObject;
    }

    private void RemovePlayer(string playerId)
    {
        GameObject value;
        if(playerUIObjects.TryGetValue(playerId, out value))
        {
            Destroy(value);
            playerUIObjects.Remove(playerId);
        }
    }

    /// <summary>
    /// Rows are keyed by player id, so only players who left lose their row, and players who share
    /// a display name each keep their own.
    /// </summary>
    private void OnPlayersUpdated(List<Player> players)
    {
        // Keys are copied to a list first because RemovePlayer removes from the dictionary, which
        // would break a live enumeration.
        foreach (var playerId in playerUIObjects.Keys.ToList())
        {
            if (!players.Exists(player => player.Id == playerId))
            {
                RemovePlayer(playerId);
            }
        }

        foreach (var player in players)
        {
            if (!playerUIObjects.ContainsKey(player.Id))
            {
                // Throws if a newly listed player has no PlayerName entry.
                string playerName = player.Data["PlayerName"].Value;
                AddPlayer(player.Id, playerName);
            }
        }
    }

    private void OnReadyButtonPressed()
    {
        StartButton.gameObject.SetActive(false);
        // Clients only hide the start button; the host also loses the back button and gets the
        // countdown.
        if (LobbyManager.Instance.IsHost)
        {
            BackButton.gameObject.SetActive(false);
            StartCoroutine(Countdown());
        }
    }

    private IEnumerator Countdown()
    {
        countdownText.gameObject.SetActive(true);
        // Shows 3, 2, 1 for one second each, then hides the text; nothing else is triggered when
        // it ends.
        for (int count = 3; count > 0; count--)
        {
            countdownText.text = count.ToString();
            yield return new WaitForSeconds(1f);
        }
        countdownText.gameObject.SetActive(false);
    }

    private void SetUpDropDown()
    {
        gameModeSelector.ClearOptions();
        List<string> gameModeNames = new List<string>();

        foreach (GameModesDataAsset gameMode in LobbyManager.Instance.GameModesList)
        {
            gameModeNames.Add(gameMode.gameMode);
        }

        // Options follow GameModesList order, so an option's index equals its index in that list.
        gameModeSelector.AddOptions(gameModeNames);
    }

    private void SetUpReadyButton()
    {
        if(LobbyManager.Instance.IsHost)
        {
            StartButton.GetComponentInChildren<TMP_Text>().text = "Start";
        }
        else
        {
            StartButton.GetComponentInChildren<TMP_Text>().text = "Ready";
        }
    }

    // Methods to navigate between pages on how to play
    public void ShowNextPage()
    {
        // Clamped at the last page, so extra presses stay there.
        currentPageIndex = Mathf.Min(currentPageIndex + 1, pages.Count - 1);
        ActivatePage(currentPageIndex);
    }

    public void ShowPreviousPage()
    {
        // Going back from the first page leaves the rules and restores the main menu; the index
        // stays 0.
        if (currentPageIndex == 0)
        {
            foreach (var mainMenu in mainMenuObjects)
            {
                mainMenu.SetActive(true);
            }
            rulesObject.SetActive(false);
        }
        currentPageIndex = Mathf.Max(currentPageIndex - 1, 0);
        ActivatePage(currentPageIndex);
    }

    private void ActivatePage(int pageIndex)
    {
        for (int i = 0; i < pages.Count; i++)
        {
            pages[i].gameObject.SetActive(i == pageIndex);
        }

        // Show/hide forward navigation button based on current page
        navigateForwardButton.gameObject.SetActive(currentPageIndex != pages.Count - 1);
    }

}
