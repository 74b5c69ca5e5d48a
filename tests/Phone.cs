using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One copy of the game driven by its typed lines, on a fresh engine with its own LOBBY_STORE
/// folder. Other phones act through the lobby stand-in under their own ids.
/// </summary>
public abstract class Phone : IDisposable
{
    private readonly string store = Path.Combine(Path.GetTempPath(), "lobby-test-" + Guid.NewGuid().ToString("N"));
    protected readonly StringWriter log = new StringWriter();
    protected readonly Host phone;
    protected string me = "Ann";

    protected Phone()
    {
        Environment.SetEnvironmentVariable("LOBBY_STORE", store);
        Console.SetOut(log);
        phone = new Host();
    }

    public void Dispose()
    {
        if (Directory.Exists(store))
        {
            Directory.Delete(store, true);
        }
    }

    protected string Screen => phone.Look();

    protected static string MyId => AuthenticationService.Instance.PlayerId;

    protected void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            phone.Frame(line);
        }
        phone.Run(0.1f);
    }

    protected static Player Named(string name, string ready = "False")
    {
        return new Player
        {
            Data = new Dictionary<string, PlayerDataObject>
            {
                ["PlayerName"] = new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, name),
                ["IsReady"] = new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, ready),
                ["GameStarted"] = new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, "False")
            }
        };
    }

    protected static void SetPlayer(string lobbyId, string playerId, string key, string value)
    {
        LobbyStore.UpdatePlayer(lobbyId, playerId, new Dictionary<string, PlayerDataObject>
        {
            [key] = new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, value)
        });
    }

    protected static string PlayerData(string lobbyId, string playerId, string key)
    {
        return LobbyStore.Get(lobbyId).Players.Single(p => p.Id == playerId).Data.GetValueOrDefault(key)?.Value;
    }

    /// <summary>
    /// This phone, as me, creates a lobby and the named guests join it; returns its id.
    /// </summary>
    protected string Create(params string[] guests)
    {
        Do("name " + me, "create Room");
        Lobby lobby = LobbyStore.Get(LobbyManager.Instance.JoinedLobby.Id);
        foreach (string guest in guests)
        {
            LobbyStore.JoinByCode(lobby.LobbyCode, Named(guest), guest);
        }
        return lobby.Id;
    }

    /// <summary>
    /// This phone hosts the guests in the given mode, all ready, and starts: Gameplay is loaded.
    /// </summary>
    protected string Started(int mode, params string[] guests)
    {
        string lobbyId = Create(guests);
        foreach (string guest in guests)
        {
            SetPlayer(lobbyId, guest, "IsReady", "True");
        }
        phone.Run(1.2f);
        Do("mode " + mode, "ready");
        phone.Run(3.2f);
        return lobbyId;
    }

    /// <summary>
    /// Shakes hard enough to roll, and waits until the die has rested and the card is revealed.
    /// </summary>
    protected void Roll()
    {
        Do("shake 3 1");
        phone.Run(7f);
    }

    protected static string[] Assigned(string lobbyId, string role)
    {
        Lobby lobby = LobbyStore.Get(lobbyId);
        string cards = PlayerData(lobbyId, lobby.HostId, "AssignedCards");
        return cards.Split('|', StringSplitOptions.RemoveEmptyEntries).Where(e => e.EndsWith("-" + role)).ToArray();
    }
}
