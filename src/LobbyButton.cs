/*
 * One button that either creates a lobby, named from the name field with room for four players, or
 * joins by the typed code. SetCreateMode picks which; until it is called, the button joins.
 */
using UnityEngine;
using TMPro;

public class LobbyButton : MonoBehaviour
{
    [SerializeField] private TMP_InputField lobbyNameInput;
    [SerializeField] private TMP_InputField lobbyCodeInput;

    private LobbyManager lobbyManager;
    private bool isCreatingLobby;

    private void Awake()
    {
        lobbyManager = FindObjectOfType<LobbyManager>();
    }

    public void OnButtonPressed()
    {
        string lobbyName = lobbyNameInput.text;
        string lobbyCode = lobbyCodeInput.text;

        if (isCreatingLobby)
        {
            lobbyManager.CreateLobby(lobbyName, 4);
        }
        else
        {
            lobbyManager.JoinLobby(lobbyCode);
        }
    }

    public void SetCreateMode(bool createMode)
    {
        isCreatingLobby = createMode;
    }
}
