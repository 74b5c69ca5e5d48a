/*
 * Runs a shake-to-roll die on a 2D physics body. Start spawns a copy of the dice prefab and points
 * the field at that copy. Update tosses the die when the device is jerked while the die is nearly
 * still. FixedUpdate damps its speed and bounces it inside a box at 70% of the camera's half size.
 * After the die has rested two seconds following a toss, it raises DiceRollEndEvent and disables
 * the component, so the event fires once.
 */
using UnityEngine;
using System;

public class DiceRollController : MonoBehaviour
{
    [SerializeField] private float shakeThreshold = 2.0f;
    [SerializeField] private float tossForce = 500f;
    [SerializeField] private float decelerationRate = 0.95f;
    [SerializeField] private GameObject diceGameObject;
    [SerializeField] private Transform diceStartPosition;

    private float tightnessFactor = 0.7f;
    private Animator diceAnimator;
    private bool isShaking = false;
    private bool isMoving = false;

    private float timeSinceStop = 0f;

    private bool wasMoving = false;

    private Vector3 lastAcceleration;
    private Rigidbody2D rb2D;

    private Camera mainCamera;
    private float screenHalfWidth;
    private float screenHalfHeight;
    public event Action DiceRollEndEvent;

    public GameObject spawnedDice => diceGameObject;

    void Start()
    {
        GameObject tempDice = Instantiate(diceGameObject);
        tempDice.transform.position = diceStartPosition.position;
        diceGameObject = tempDice;
        

        rb2D = diceGameObject.GetComponent<Rigidbody2D>();
        diceAnimator = diceGameObject.GetComponent<Animator>();
        diceAnimator.SetBool("isRolling", false);


        rb2D.freezeRotation = true;
        rb2D.gravityScale = 0f;

        mainCamera = Camera.main;
        // Orthographic half extents: size 5 at aspect 0.5 gives 2.5 by 5, so the bounce limits
        // become 1.75 and 3.5.
        screenHalfWidth = mainCamera.aspect * mainCamera.orthographicSize;
        screenHalfHeight = mainCamera.orthographicSize;
    }

    void Update()
    {
        DetectShake();
        diceAnimator.SetBool("isRolling", isMoving);

        if (isShaking)
        {
            if (rb2D.velocity.magnitude < 0.1f)
            {
                // DetectShake has already stored this frame's reading in lastAcceleration, so the
                // toss follows the current acceleration's x and y, not the change that triggered
                // the shake.
                Vector2 tossDirection = lastAcceleration;
                // Besides the jerk, the reading itself must exceed the threshold for a toss.
                if (tossDirection.magnitude > shakeThreshold)
                {
                    ApplyToss(tossDirection);
                    wasMoving = true;
                    timeSinceStop = 0f; // Reset the timer when the dice starts moving again
                }
            }
        }
    }

    void FixedUpdate()
    {
        if (rb2D.velocity.magnitude > 0.1f)
        {
            // Damping per physics step: at 0.95, a speed of 10 falls below 0.1 after about 90
            // steps, roughly 1.8 seconds at a 0.02 second step.
            rb2D.velocity *= decelerationRate;
            isMoving = true; 
            timeSinceStop = 0f; // Reset the timer when the dice is moving
        }
        else
        {
            isMoving = false; // Dice has stopped rolling
            timeSinceStop += Time.fixedDeltaTime;
            if (rb2D.velocity.magnitude < 0.1f)
            {
                rb2D.velocity = Vector2.zero;

                // A new face is picked on every still physics step, so the face left showing is
                // the one picked on the step that ends the roll.
                int diceSide = UnityEngine.Random.Range(1, 7);
                diceAnimator.SetInteger("DiceSide", diceSide);

                // wasMoving is set only by a toss, so a die never tossed never ends the roll.
                // Disabling stops both Update and FixedUpdate, so no further tosses are taken.
                if (wasMoving && timeSinceStop >= 2f)
                {
                    Debug.Log("calling the event");
                    DiceRollEndEvent?.Invoke();
                    timeSinceStop = 0f;
                    wasMoving = false;
                    enabled = false;
                }
            }
        }

        // Constrain dice movement within screen boundaries
        if (rb2D.velocity.magnitude > 0.1f)
        {
            if (Mathf.Abs(diceGameObject.transform.position.x) > screenHalfWidth * tightnessFactor)
            {
                // Reflects the outward axis and clamps the position back to the edge, so the next
                // step does not flip the velocity again.
                rb2D.velocity = new Vector2(-rb2D.velocity.x, rb2D.velocity.y);
                diceGameObject.transform.position = new Vector3(Mathf.Clamp(diceGameObject.transform.position.x, -screenHalfWidth * tightnessFactor, screenHalfWidth * tightnessFactor), diceGameObject.transform.position.y, diceGameObject.transform.position.z);
            }
            if (Mathf.Abs(diceGameObject.transform.position.y) > screenHalfHeight * tightnessFactor)
            {
                rb2D.velocity = new Vector2(rb2D.velocity.x, -rb2D.velocity.y);
                diceGameObject.transform.position = new Vector3(diceGameObject.transform.position.x, Mathf.Clamp(diceGameObject.transform.position.y, -screenHalfHeight * tightnessFactor, screenHalfHeight * tightnessFactor), diceGameObject.transform.position.z);
            }
        }
    }

    void DetectShake()
    {
        Vector3 currentAcceleration = Input.acceleration; // Get device's current acceleration
        if ((currentAcceleration - lastAcceleration).magnitude > shakeThreshold)
        {
            isShaking = true;
        }
        else
        {
            isShaking = false;
        }
        lastAcceleration = currentAcceleration;
    }

    void ApplyToss(Vector2 tossDirection)
    {
        rb2D.velocity = Vector2.zero; // Reset velocity to ensure consistent toss
        rb2D.AddForce(tossDirection * tossForce, ForceMode2D.Impulse);
    }
}
