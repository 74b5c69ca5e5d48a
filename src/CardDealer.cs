/*
 * Deals roles on the host and lets each client look up its own card. On the host, Start captures
 * the lobby's players and game mode. DealCards then picks a jester (second game mode only), a
 * thief from the rest, and guards for everyone else, and writes them as one string into the host's
 * lobby player data under "AssignedCards". A client later calls DoGetAssignedCardForPlayer, which
 * finds its own name in the host's entry and raises TakeCardEvent with the card index and role.
 * The deal lists are exposed unchanged so the UI can map that index to a sprite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.UI;

public class CardDealer : MonoBehaviour
{
    public event Action<int, string> TakeCardEvent;
    
    private List<Player> players = new List<Player>();

    [SerializeField] private List<Sprite> thiefCardsList = new List<Sprite>();
    [SerializeField] private List<Sprite> guardCardsList = new List<Sprite>();
    [SerializeField] private List<Sprite> cultistCardList = new List<Sprite>();
    [SerializeField] private List<Sprite> dealThiefCardsList = new List<Sprite>();
    [SerializeField] private List<Sprite> dealGuardCardsList = new List<Sprite>();
    [SerializeField] private List<Sprite> dealCultistCardList = new List<Sprite>();

    public List<Sprite> ThiefCardsList => dealThiefCardsList;
    public List<Sprite> GuardCardsList => dealGuardCardsList;
    public List<Sprite> CultistCardList => dealCultistCardList;

    private string gameMode;

    void Awake()
    {
    }

    /// <summary>
    /// Only the host fills players and gameMode; on other clients players stays empty, so DealCards
    /// would stop at its empty check.
    /// </summary>
    void Start() 
    {
        if (LobbyManager.Instance.IsHost)
        {
            players = LobbyManager.Instance.JoinedLobby.Players;
            gameMode = LobbyManager.Instance.GetSelectedGameModeFromLobbyData();
        }
    }

    public async void DealCards()
    {
        // Returns before anything is written to the lobby; only the guard pool and the player list
        // are checked here.
        if (guardCardsList.Count == 0 || players.Count == 0)
        {
            Debug.LogError("Not enough cards or players to deal!");
            return;
        }

        string playerId = AuthenticationService.Instance.PlayerId;
        // Format is "name-index-role" entries joined by "|", e.g. "Ann-2-Thief|Bob-0-Guard". Names
        // containing '|' would break the parsing in GetAssignedCardForPlayer.
        string assignedCardsString = "";
        Player jesterPlayer = null;

        // Only the second entry of the lobby's game mode list adds a jester; any other mode deals
        // just a thief and guards.
        if(gameMode == LobbyManager.Instance.GameModesList[1].gameMode)
        {
            jesterPlayer = SelectRandomJesterPlayer();
            string jesterPlayerName = jesterPlayer.Data.ContainsKey("PlayerName") ? jesterPlayer.Data["PlayerName"].Value : "Unknown Player";

            int jesterRandomCardIndex = UnityEngine.Random.Range(0, cultistCardList.Count);
            Debug.Log("Assigning jester card index: " + jesterRandomCardIndex + " to player: " + jesterPlayerName);
            // Role names come from GamePlayManager.RoleList by position (0 thief, 1 guard, 2 the
            // cultist-card role), and the UI matches them by the same positions.
            assignedCardsString += jesterPlayerName + "-" + jesterRandomCardIndex.ToString() + "-" + GamePlayManager.Instance.RoleList[2].role;
            assignedCardsString += "|";
            // Clients index the untouched deal lists. One card is drawn from each of the jester's
            // and thief's lists, so the drawn index is its position there; guards look theirs up.
            cultistCardList.RemoveAt(jesterRandomCardIndex);
        }

        // With no jester, exclusion is null and every player is a candidate.
        Player thiefPlayer = SelectRandomThiefPlayer(jesterPlayer); // Exclude jester player from being selected as a thief
        if (thiefPlayer != null)
        {
            string thiefPlayerName = thiefPlayer.Data.ContainsKey("PlayerName") ? thiefPlayer.Data["PlayerName"].Value : "Unknown Player";

            int thiefRandomCardIndex = UnityEngine.Random.Range(0, thiefCardsList.Count);
            Debug.Log("Assigning thief card index: " + thiefRandomCardIndex + " to player: " + thiefPlayerName);
            assignedCardsString += thiefPlayerName + "-" + thiefRandomCardIndex.ToString() + "-" + GamePlayManager.Instance.RoleList[0].role;
            assignedCardsString += "|";
            thiefCardsList.RemoveAt(thiefRandomCardIndex);
        }

        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != thiefPlayer && players[i] != jesterPlayer) 
            {
                Player guardPlayer = players[i];
                string playerName = guardPlayer.Data.ContainsKey("PlayerName") ? guardPlayer.Data["PlayerName"].Value : "Unknown Player";

                int guardRandomCardIndex = UnityEngine.Random.Range(0, guardCardsList.Count);
                // The sprite comes from the shrinking pool, but the index sent is its position in
                // the full deal list: if A and B are used and the pool is [C, D], drawing 1 sends
                // dealGuardCardsList.IndexOf(D). A sprite listed twice resolves to its first
                // position.
                int chosenGuardCardIndex = dealGuardCardsList.IndexOf(guardCardsList[guardRandomCardIndex]);
                Debug.Log("Assigning guard card index: " + chosenGuardCardIndex + " to player: " + playerName);
                assignedCardsString += playerName + "-" + chosenGuardCardIndex.ToString() + "-" + GamePlayManager.Instance.RoleList[1].role;
                // No separator follows the last player in the list, so when that player is the
                // thief or jester the string ends in '|'. The empty entry this leaves is skipped
                // by the three-field check in GetAssignedCardForPlayer.
                if (i < players.Count - 1)
                {
                    assignedCardsString += "|";
                }
                // Removing the drawn sprite keeps two guards from sharing a card, so the pool
                // needs at least one card per guard.
                guardCardsList.RemoveAt(guardRandomCardIndex);
            }
        }

        // The string is stored on the calling host's own entry; clients find it through the
        // lobby's HostId.
        Player playerToUpdate = LobbyManager.Instance.JoinedLobby.Players.FirstOrDefault(p => p.Id == playerId);
        if (playerToUpdate != null)
        {
            var dataDictionary = playerToUpdate.Data;
            dataDictionary["AssignedCards"] = new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, assignedCardsString);

            await LobbyService.Instance.UpdatePlayerAsync(LobbyManager.Instance.JoinedLobby.Id, playerId, new UpdatePlayerOptions
            {
                Data = dataDictionary
            });
        }
    }

    private Player SelectRandomThiefPlayer(Player exclusion)
    {
        string forbiddenPlayerName = "";
        if (exclusion != null)
        {
            // Exclusion is by display name, so any player sharing the jester's name is also left
            // out.
            forbiddenPlayerName = exclusion.Data["PlayerName"].Value;
        }
        
        List<Player> nonJesterPlayers = new List<Player>();
        foreach (var player in players)
        {
            if (player.Data["PlayerName"].Value != forbiddenPlayerName)
            {
                nonJesterPlayers.Add(player);
            }
        }

        if (nonJesterPlayers.Count == 0)
        {
            Debug.LogError("No non-jester players found.");
            return null;
        }

        int randomIndex = UnityEngine.Random.Range(0, nonJesterPlayers.Count);
        return nonJesterPlayers[randomIndex];
    }

    private Player SelectRandomJesterPlayer()
    {
        int randomIndex = UnityEngine.Random.Range(0, players.Count);
        return players[randomIndex];
    }

    public void DoGetAssignedCardForPlayer()
    {
        GetAssignedCardForPlayer();
    }

    /// <summary>
    /// Reads the locally held JoinedLobby, so the deal is found only once that copy includes the
    /// host's update. DoGetAssignedCardForPlayer ignores the returned string; the result reaches
    /// callers through TakeCardEvent.
    /// </summary>
    private string GetAssignedCardForPlayer()
    {
        string playerId = AuthenticationService.Instance.PlayerId;
        Player hostPlayer = LobbyManager.Instance.JoinedLobby.Players.FirstOrDefault(p => p.Id == LobbyManager.Instance.JoinedLobby.HostId);

        if (hostPlayer != null)
        {
            string assignedCardsString = hostPlayer.Data?.GetValueOrDefault("AssignedCards")?.Value;

            if (!string.IsNullOrEmpty(assignedCardsString))
            {
                string playerName = GetPlayerName(playerId);
                foreach (string assignedCardInfo in assignedCardsString.Split('|'))
                {
                    // A name may itself hold '-', so the index and role are the last two fields.
                    string[] assignedCardInfoSplit = assignedCardInfo.Split('-');
                    int fields = assignedCardInfoSplit.Length;
                    // For example "Mary-Ann-3-Guard" splits into four fields: the first two rejoin
                    // to "Mary-Ann", 3 is the index and Guard the role.
                    if (fields >= 3 && string.Join("-", assignedCardInfoSplit.Take(fields - 2)) == playerName)
                    {
                        // Throws if the index field is not an integer.
                        int chosenCardIndex = int.Parse(assignedCardInfoSplit[fields - 2]);
                        string playerRole = assignedCardInfoSplit[fields - 1];

                        // The first entry with a matching name wins, so players who share a name
                        // all receive that same entry.
                        TakeCardEvent?.Invoke(chosenCardIndex, playerRole);

                        return assignedCardInfoSplit[fields - 2]; // Card number found and returned
                    }
                }
            }
        }

        return null; 
    }

    private string GetPlayerName(string playerId)
    {
        Player player = LobbyManager.Instance.JoinedLobby.Players.FirstOrDefault(p => p.Id == playerId);
        // Null when the id is not in the lobby or has no PlayerName entry.
        return player?.Data.GetValueOrDefault("PlayerName")?.Value;
    }
}
