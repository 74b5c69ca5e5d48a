// Stand-in for Unity Gaming Services (Unity.Services.Core, .Authentication, .Lobbies): anonymous
// sign-in, and a lobby server whose lobbies live as JSON files in the LOBBY_STORE folder, so that
// several copies of the program share them. Not Unity's code; only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Lobbies.Models;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        /// <summary>
        /// Does nothing and finishes at once, while Unity's call sets up the services' core before
        /// other services are used.
        /// </summary>
        public static Task InitializeAsync()
        {
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();

        public string PlayerId { get; private set; }

        /// <summary>
        /// Each sign-in is a new anonymous player.
        /// </summary>
        public Task SignInAnonymouslyAsync()
        {
            PlayerId = Guid.NewGuid().ToString("N");
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Lobbies
{
    /// <summary>
    /// Takes only a message here, whereas Unity's exception also carries a Reason that tells the
    /// kind of failure.
    /// </summary>
    public class LobbyServiceException : Exception
    {
        public LobbyServiceException(string message) : base(message)
        {
        }
    }

    public class CreateLobbyOptions
    {
        public bool IsPrivate;
        public Player Player;
    }

    public class JoinLobbyByCodeOptions
    {
        public Player Player;
    }

    public class UpdatePlayerOptions
    {
        public Dictionary<string, PlayerDataObject> Data;
    }

    public class UpdateLobbyOptions
    {
        public Dictionary<string, DataObject> Data;
    }

    public static class Lobbies
    {
        public static LobbyService Instance => LobbyService.Instance;
    }

    /// <summary>
    /// The client: each request goes out after the calling frame's Update, as a network call
    /// would, and is made as the signed-in player.
    /// </summary>
    public class LobbyService
    {
        public static LobbyService Instance { get; } = new LobbyService();

        private static string Caller => AuthenticationService.Instance.PlayerId;

        private static async Task<T> Send<T>(Func<T> request)
        {
            await Task.Yield();
            return request();
        }

        public Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options)
        {
            return Send(() => LobbyStore.Create(lobbyName, maxPlayers, options.IsPrivate, options.Player, Caller));
        }

        public Task<Lobby> JoinLobbyByCodeAsync(string lobbyCode, JoinLobbyByCodeOptions options)
        {
            return Send(() => LobbyStore.JoinByCode(lobbyCode, options.Player, Caller));
        }

        public Task<Lobby> GetLobbyAsync(string lobbyId)
        {
            return Send(() => LobbyStore.Get(lobbyId));
        }

        public Task<Lobby> UpdatePlayerAsync(string lobbyId, string playerId, UpdatePlayerOptions options)
        {
            return Send(() => LobbyStore.UpdatePlayer(lobbyId, playerId, options.Data));
        }

        /// <summary>
        /// Any caller may change the lobby's data here, while Unity's service lets only the host
        /// update a lobby.
        /// </summary>
        public Task<Lobby> UpdateLobbyAsync(string lobbyId, UpdateLobbyOptions options)
        {
            return Send(() => LobbyStore.UpdateLobby(lobbyId, options.Data));
        }

        public Task RemovePlayerAsync(string lobbyId, string playerId)
        {
            return Send(() => LobbyStore.RemovePlayer(lobbyId, playerId));
        }

        /// <summary>
        /// Rewrites the lobby file with no data changes, so only LastUpdated moves. Nothing in this
        /// stub marks a lobby inactive when heartbeats stop, unlike Unity's service.
        /// </summary>
        public Task SendHeartbeatPingAsync(string lobbyId)
        {
            return Send(() => LobbyStore.UpdateLobby(lobbyId, new Dictionary<string, DataObject>()));
        }
    }

    /// <summary>
    /// The server: one JSON file a lobby in the LOBBY_STORE folder (default: a folder under the
    /// system's temp path). Each request holds the folder's lock file; writes replace the file whole.
    /// </summary>
    public static class LobbyStore
    {
        private static string Folder => Environment.GetEnvironmentVariable("LOBBY_STORE") ?? Path.Combine(Path.GetTempPath(), "lobby-store");

        private static string FileOf(string lobbyId) => Path.Combine(Folder, lobbyId + ".json");

        /// <summary>
        /// The caller becomes the host and first player; the code is six random letters and digits.
        /// </summary>
        public static Lobby Create(string name, int maxPlayers, bool isPrivate, Player player, string callerId)
        {
            player.Id = callerId;
            const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            string code = new string(Enumerable.Range(0, 6).Select(i => letters[Random.Shared.Next(letters.Length)]).ToArray());
            Lobby lobby = new Lobby
            {
                Id = Guid.NewGuid().ToString("N"), LobbyCode = code, Name = name, MaxPlayers = maxPlayers,
                IsPrivate = isPrivate, HostId = callerId, Players = new List<Player> { player }
            };
            return Locked(() => Save(lobby));
        }

        public static Lobby JoinByCode(string lobbyCode, Player player, string callerId)
        {
            return Locked(() =>
            {
                Lobby lobby = Directory.GetFiles(Folder, "*.json").Select(Read).FirstOrDefault(l => l.LobbyCode == lobbyCode)
                    ?? throw new LobbyServiceException("Lobby not found for code " + lobbyCode);
                if (lobby.Players.Count >= lobby.MaxPlayers)
                {
                    throw new LobbyServiceException("Lobby is full");
                }
                player.Id = callerId;
                lobby.Players.Add(player);
                return Save(lobby);
            });
        }

        public static Lobby Get(string lobbyId)
        {
            return Locked(() => Load(lobbyId));
        }

        /// <summary>
        /// The given keys are merged into the player's data.
        /// </summary>
        public static Lobby UpdatePlayer(string lobbyId, string playerId, Dictionary<string, PlayerDataObject> data)
        {
            return Locked(() =>
            {
                Lobby lobby = Load(lobbyId);
                Player player = lobby.Players.FirstOrDefault(p => p.Id == playerId) ?? throw new LobbyServiceException("Player not in lobby");
                foreach (KeyValuePair<string, PlayerDataObject> pair in data)
                {
                    player.Data[pair.Key] = pair.Value;
                }
                return Save(lobby);
            });
        }

        /// <summary>
        /// The given keys are merged into the lobby's data; no keys only marks it as alive.
        /// </summary>
        public static Lobby UpdateLobby(string lobbyId, Dictionary<string, DataObject> data)
        {
            return Locked(() =>
            {
                Lobby lobby = Load(lobbyId);
                foreach (KeyValuePair<string, DataObject> pair in data)
                {
                    lobby.Data[pair.Key] = pair.Value;
                }
                return Save(lobby);
            });
        }

        /// <summary>
        /// The lobby is gone with its last player.
        /// </summary>
        public static Lobby RemovePlayer(string lobbyId, string playerId)
        {
            return Locked(() =>
            {
                Lobby lobby = Load(lobbyId);
                if (lobby.Players.RemoveAll(p => p.Id == playerId) == 0)
                {
                    throw new LobbyServiceException("Player not in lobby");
                }
                if (lobby.Players.Count == 0)
                {
                    File.Delete(FileOf(lobbyId));
                    return lobby;
                }
                return Save(lobby);
            });
        }

        private static Lobby Load(string lobbyId)
        {
            return File.Exists(FileOf(lobbyId)) ? Read(FileOf(lobbyId)) : throw new LobbyServiceException("Lobby not found");
        }

        private static Lobby Read(string path)
        {
            return JsonSerializer.Deserialize<Lobby>(File.ReadAllText(path));
        }

        private static Lobby Save(Lobby lobby)
        {
            lobby.LastUpdated = DateTime.UtcNow;
            string temporary = FileOf(lobby.Id) + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(temporary, JsonSerializer.Serialize(lobby));
            File.Move(temporary, FileOf(lobby.Id), true);
            return lobby;
        }

        private static T Locked<T>(Func<T> request)
        {
            Directory.CreateDirectory(Folder);
            FileStream held = null;
            while (held == null)
            {
                try
                {
                    held = new FileStream(Path.Combine(Folder, "lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException)
                {
                    Thread.Sleep(5);
                }
            }
            using (held)
            {
                return request();
            }
        }
    }
}

namespace Unity.Services.Lobbies.Models
{
    public class Lobby
    {
        public string Id { get; set; }
        public string LobbyCode { get; set; }
        public string Name { get; set; }
        public int MaxPlayers { get; set; }
        public bool IsPrivate { get; set; }
        public string HostId { get; set; }
        public DateTime LastUpdated { get; set; }
        public List<Player> Players { get; set; } = new List<Player>();
        public Dictionary<string, DataObject> Data { get; set; } = new Dictionary<string, DataObject>();
    }

    public class Player
    {
        public string Id { get; set; }
        public Dictionary<string, PlayerDataObject> Data { get; set; } = new Dictionary<string, PlayerDataObject>();
    }

    public class PlayerDataObject
    {
        public PlayerDataObject(VisibilityOptions visibility, string value)
        {
            Visibility = visibility;
            Value = value;
        }

        /// <summary>
        /// Only Member is defined here, while Unity's enum also has Public and Private.
        /// </summary>
        public enum VisibilityOptions
        {
            Member
        }

        public VisibilityOptions Visibility { get; }
        public string Value { get; }
    }

    public class DataObject
    {
        public DataObject(VisibilityOptions visibility, string value)
        {
            Visibility = visibility;
            Value = value;
        }

        /// <summary>
        /// Only Member is defined here, while Unity's enum also has Public and Private.
        /// </summary>
        public enum VisibilityOptions
        {
            Member
        }

        public VisibilityOptions Visibility { get; }
        public string Value { get; }
    }
}
