using System.Linq;
using System.Text.RegularExpressions;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using Xunit;

/// <summary>
/// Covers sign-in, creating and joining lobbies, readiness, and the host's start, with one phone
/// acting through the game's screen. Other players are played by calling LobbyStore directly under
/// ids such as "hal". Runs of 1.2 seconds give the phone time to poll the lobby and show what
/// others changed.
/// </summary>
public class LobbyTests : Phone
{
    [Fact]
    public void StartSignsInAnonymouslyAndShowsTheMainMenu()
    {
        Assert.False(string.IsNullOrEmpty(MyId));
        Assert.Contains("Canvas/MainMenu/NameInput []", Screen);
    }

    [Fact]
    public void CreateMakesAPrivateLobbyForFourWithTheHostListedAndAHeartbeat()
    {
        string lobbyId = Create();
        phone.Run(1.2f);
        Lobby lobby = LobbyStore.Get(lobbyId);
        Assert.True(lobby.IsPrivate);
        Assert.Equal(4, lobby.MaxPlayers);
        Assert.Equal(MyId, lobby.HostId);
        Assert.Contains("LobbyListPanel/LobbyCode \"" + lobby.LobbyCode + "\"", Screen);
        Assert.Contains("StartButton/Text \"Start\"", Screen);
        Assert.Contains("PlayerRow(Clone)/Name \"Ann\"", Screen);
        // After 15 more seconds a heartbeat should have rewritten the lobby, so its LastUpdated is
        // later than the copy read before.
        phone.Run(15f);
        Assert.True(LobbyStore.Get(lobbyId).LastUpdated > lobby.LastUpdated);
    }

    [Fact]
    public void JoinByCodeShowsEveryPlayerAsTheyComeAndGo()
    {
        Lobby lobby = LobbyStore.Create("Room", 4, true, Named("Hal"), "hal");
        Do("name Bob", "join " + lobby.LobbyCode);
        LobbyStore.JoinByCode(lobby.LobbyCode, Named("Cy"), "cy");
        phone.Run(1.2f);
        Assert.Contains("LobbyCode \"" + lobby.LobbyCode + "\"", Screen);
        // Three names are visible: the host made through the store, this phone as Bob, and Cy, who
        // joined after Bob.
        Assert.Equal(3, new[] { "Hal", "Bob", "Cy" }.Count(name => Screen.Contains("/Name \"" + name + "\"")));
        Assert.Contains("StartButton/Text \"Ready\"", Screen);
        LobbyStore.RemovePlayer(lobby.Id, "cy");
        phone.Run(1.2f);
        Assert.DoesNotContain("\"Cy\"", Screen);
        // A second player also named Hal joins under another id and leaves again. Exactly one Hal
        // row afterwards shows rows are removed by player and not by name.
        LobbyStore.JoinByCode(lobby.LobbyCode, Named("Hal"), "hal2");
        phone.Run(1.2f);
        LobbyStore.RemovePlayer(lobby.Id, "hal2");
        phone.Run(1.2f);
        Assert.Single(Regex.Matches(Screen, "/Name \"Hal\""));
    }

    [Fact]
    public void JoinIsRefusedForAnUnknownCodeAndAFullLobby()
    {
        Do("name Bob", "join NOCODE");
        Assert.Contains("Error joining lobby: Lobby not found", log.ToString());
        Lobby lobby = LobbyStore.Create("Room", 4, true, Named("Hal"), "hal");
        // Three guests plus the host fill the four places, so this phone's join must fail.
        foreach (string guest in new[] { "cy", "di", "ed" })
        {
            LobbyStore.JoinByCode(lobby.LobbyCode, Named(guest), guest);
        }
        Do("join " + lobby.LobbyCode);
        Assert.Contains("Error joining lobby: Lobby is full", log.ToString());
        Assert.Contains("Canvas/MainMenu/JoinButton", Screen);
        Assert.DoesNotContain(LobbyStore.Get(lobby.Id).Players, p => p.Id == MyId);
    }

    [Fact]
    public void BackAndQuitLeaveTheLobby()
    {
        string lobbyId = Create("bob");
        Do("back");
        Assert.DoesNotContain(LobbyStore.Get(lobbyId).Players, p => p.Id == MyId);
        Assert.Contains("Canvas/MainMenu/CreateButton", Screen);
        Assert.DoesNotContain("LobbyListPanel", Screen);
        Do("join " + LobbyStore.Get(lobbyId).LobbyCode, "quit");
        Assert.DoesNotContain(LobbyStore.Get(lobbyId).Players, p => p.Id == MyId);
    }

    [Fact]
    public void TheHostsPickedModeIsStoredAtStart()
    {
        string lobbyId = Create();
        // The '>' marks Classic as the selected entry.
        Assert.Contains("GameModeDropdown {>Classic, Jester}", Screen);
        Do("mode 1", "ready");
        Assert.Equal("Jester", LobbyStore.Get(lobbyId).Data["gameMode"].Value);
    }

    [Fact]
    public void GuestReadySetsItsFlagAndHidesItsButtonOnce()
    {
        // The host is already ready, so only this guest's flag is under test.
        Lobby lobby = LobbyStore.Create("Room", 4, true, Named("Hal", "True"), "hal");
        Do("name Bob", "join " + lobby.LobbyCode, "ready");
        Assert.Equal("True", PlayerData(lobby.Id, MyId, "IsReady"));
        Assert.DoesNotContain("StartButton", Screen);
        phone.Run(1.2f);
        // Toggling again is called directly because the button is hidden. It should fail with a
        // logged error and leave the flag at True.
        Engine.Frame(() => LobbyManager.Instance.TogglePlayerReadyStatus());
        phone.Run(0.1f);
        Assert.Contains("Error: Failed to set the player data", log.ToString());
        Assert.Equal("True", PlayerData(lobby.Id, MyId, "IsReady"));
    }

    [Fact]
    public void HostStartWaitsForEveryoneThenCountsDownAndLoadsGameplay()
    {
        string lobbyId = Create("bob");
        phone.Run(1.2f);
        Do("ready");
        // The guest bob is not ready yet, so pressing ready as host neither starts the countdown
        // nor sets GameStarted.
        phone.Run(3.5f);
        Assert.Contains("StartButton", Screen);
        Assert.Equal("False", PlayerData(lobbyId, MyId, "GameStarted"));
        SetPlayer(lobbyId, "bob", "IsReady", "True");
        phone.Run(1.2f);
        Do("ready");
        Assert.Contains("Countdown \"3\"", Screen);
        Assert.DoesNotContain("StartButton", Screen);
        Assert.DoesNotContain("BackButton", Screen);
        Assert.Equal("True", PlayerData(lobbyId, MyId, "GameStarted"));
        phone.Run(1f);
        Assert.Contains("Countdown \"2\"", Screen);
        // The countdown began at 3, so one second plus two more brings Gameplay in.
        phone.Run(2f);
        Assert.Contains("Canvas/ShakeText", Screen);
    }

    [Fact]
    public void AGuestThatSeesTheStartKeepsTheHostsModeAndLoadsGameplay()
    {
        Lobby lobby = LobbyStore.Create("Room", 4, true, Named("Hal", "True"), "hal");
        Do("name Bob", "join " + lobby.LobbyCode, "ready");
        // The host's mode and start are written straight into the store, as a host phone would.
        LobbyStore.UpdateLobby(lobby.Id, new System.Collections.Generic.Dictionary<string, DataObject>
        {
            ["gameMode"] = new DataObject(DataObject.VisibilityOptions.Member, "Jester")
        });
        SetPlayer(lobby.Id, "hal", "GameStarted", "True");
        // The 4.5 seconds cover polling for the host's start plus the countdown.
        phone.Run(4.5f);
        Assert.Equal("Jester", LobbyStore.Get(lobby.Id).Data["gameMode"].Value);
        Assert.Equal("True", PlayerData(lobby.Id, MyId, "GameStarted"));
        Assert.Contains("Canvas/ShakeText", Screen);
    }
}
