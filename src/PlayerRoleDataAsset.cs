/*
 * Editor-created asset holding one role name and its description as plain strings.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PlayerRoleData", menuName = "Custom/Player Role Data")]
public class PlayerRoleDataAsset : ScriptableObject
{
    public string role;
    public string description;
}
