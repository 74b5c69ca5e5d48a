/*
 * Editor-created asset holding a game mode's name and description, listed by the lobby manager's
 * serialized gameModesList.
 */
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using UnityEngine;

[CreateAssetMenu(fileName = "GameModeData", menuName = "Custom/Game Mode Data")]
public class GameModesDataAsset : ScriptableObject
{
    public string gameMode;
    public string description;
}
