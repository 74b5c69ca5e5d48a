/*
 * Holds the role data assets for the scene and coordinates the deal: on start the host has
 * CardDealer deal, and when the dice roll ends each client asks CardDealer for its own assigned
 * card.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GamePlayManager : MonoBehaviour
{
    [SerializeField] private CardDealer cardDealer;
    [SerializeField] private DiceRollController diceRollController;
    [SerializeField] private GamePlayUIManager gamePlayUIManager;
    [SerializeField] private List<PlayerRoleDataAsset> roleList = new List<PlayerRoleDataAsset>();
    public static GamePlayManager Instance { get; private set; }
    public List<PlayerRoleDataAsset> RoleList => roleList;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }
    }

    void Start()
    {
        diceRollController.DiceRollEndEvent += OnDiceRollEnd;

        if (LobbyManager.Instance.IsHost)
        {
            // DealCards is async void, so Start returns before the lobby update completes.
            cardDealer.DealCards();
        }
    }

    public void DoBackToMainMenu()
    {
        BackToMainMenu();
    }

    private void BackToMainMenu()
    {
        Destroy(LobbyManager.Instance.gameObject);
        SceneManager.LoadScene("Lobby");
    }

    private void OnDiceRollEnd()
    {
        cardDealer.DoGetAssignedCardForPlayer();
    }
}
