/*
 * Drives the gameplay screen. At start it hides the card and the dice toggle button. When the roll
 * ends it parks the die at the target spot, hides the shake prompt and shows the toggle. On
 * TakeCardEvent it fills the card's image, title and description from the matching role and shows
 * the card. FlipCard and ToggleDice are handlers for the shown card and die.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GamePlayUIManager : MonoBehaviour
{
    [SerializeField] private CardDealer cardDealer;
    [SerializeField] private DiceRollController diceRollController;
    [SerializeField] private GameObject Dice;
    [SerializeField] private GameObject ToggleButton;
    [SerializeField] private TMP_Text shakeText;


    [SerializeField] private Transform targetLocation;
    [SerializeField] private GameObject card; 


    [SerializeField] private Sprite cardBack;
    [SerializeField] private Sprite cardFrame;
    [SerializeField] private Image cardFrameImage;
    [SerializeField] private Image cardImage; 

    [SerializeField] private TMP_Text cardDescription;
    [SerializeField] private TMP_Text cardTitle;


    private int diceSide = 0;

    private Sprite chosenSprite;

    public GameObject spawnedDice => Dice;

    private void OnDisable()
    {
        // Only the dice subscription is removed here; the card event subscription made in Start
        // remains.
        diceRollController.DiceRollEndEvent -= OnDiceRollEnd;
    }

    void Start()
    {
        card.SetActive(false);
        ToggleButton.SetActive(false);
        diceRollController.DiceRollEndEvent += OnDiceRollEnd;
        cardDealer.TakeCardEvent += OnCardTaken;
    }

    private void OnDiceRollEnd()
    {
        // spawnedDice is the instance DiceRollController spawned, not this class's Dice field.
        diceRollController.spawnedDice.transform.position = targetLocation.position;
        shakeText.gameObject.SetActive(false);
        ToggleButton.SetActive(true);
    }

    private void OnCardTaken(int chosenCardIndex, string playerRole)
    {
        Debug.Log("Taking card - " + chosenCardIndex + " as a " + playerRole);
        // Roles are told apart by position in RoleList, matching what CardDealer writes: 0 thief,
        // 1 guard, 2 the cultist-card role. A role matching none of them still shows the card with
        // its previous contents.
        if (playerRole == GamePlayManager.Instance.RoleList[0].role)
        {
            // The index refers to the full deal list, which CardDealer never shrinks.
            chosenSprite = cardDealer.ThiefCardsList[chosenCardIndex];
            cardImage.sprite = chosenSprite;
            cardDescription.text = GamePlayManager.Instance.RoleList[0].description;
            cardTitle.text = GamePlayManager.Instance.RoleList[0].role;
        }
        else if (playerRole == GamePlayManager.Instance.RoleList[1].role)
        {
            chosenSprite = cardDealer.GuardCardsList[chosenCardIndex];
            cardImage.sprite = chosenSprite;
            cardDescription.text = GamePlayManager.Instance.RoleList[1].description;
            cardTitle.text = GamePlayManager.Instance.RoleList[1].role;
        }
        else if (playerRole == GamePlayManager.Instance.RoleList[2].role)
        {
            chosenSprite = cardDealer.CultistCardList[chosenCardIndex];
            cardImage.sprite = chosenSprite;
            cardDescription.text = GamePlayManager.Instance.RoleList[2].description;
            cardTitle.text = GamePlayManager.Instance.RoleList[2].role;
        }
        card.gameObject.SetActive(true);
    }


    public void ToggleDice()
    {
        Renderer diceRenderer = diceRollController.spawnedDice.GetComponent<Renderer>();
        if (diceRenderer != null)
        {
            diceRenderer.enabled = !diceRenderer.enabled;
        }
        else
        {
            Debug.LogError("Renderer component not found on the spawned dice GameObject.");
        }
    }

    public void FlipCard()
    {
        // Any sprite other than cardFrame counts as the back, so the first flip shows the front
        // unless the frame already shows it.
        if (cardFrameImage.sprite == cardFrame)
        {
            cardDescription.gameObject.SetActive(false);
            cardTitle.gameObject.SetActive(false);
            cardFrameImage.sprite = cardBack;
        }
        else 
        {
            cardDescription.gameObject.SetActive(true);
            cardTitle.gameObject.SetActive(true);
            cardFrameImage.sprite = cardFrame;
        }
    }

}
