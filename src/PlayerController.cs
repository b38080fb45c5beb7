/*
 * Drives the player. Each frame it reads the movement axes and moves the rigidbody and animator
 * while idle or walking. It runs timed attack and knockback coroutines, and applies damage, XP,
 * levels and quest progress to shared value objects, announcing changes through signals.
 * currentState is shared with other components: Dialog sets interact and idle, and Hit sets
 * stagger. A kill either advances the quest or grants flat XP; XP past 100 raises the level, and
 * each level adds one point to max health or damage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only idle and walk let Update move the player; attack, interact and stagger also block new
/// attacks.
/// </summary>
public enum PlayerState
{
    idle,
    walk,
    attack,
    interact,
    stagger
}

public class PlayerController : MonoBehaviour
{
    public float walkingSpeed;
    public PlayerState currentState;

    private Rigidbody2D playerRigidbody;
    private SpriteRenderer spriteRenderer;

    private Material originalMaterial;
    private Vector3 change;
    private AudioSource audioSource;
    private Animator animator;
    public AudioClip[] sounds;
    public GameObject popUp;

    public Material flashMaterial;
    public IntValue currentHealth;
    public IntValue maxHealth;
    public FloatValue currentDamage;
    public SignalSender healthSignal;
    public SignalSender gameOverSignal;
    public SignalSender questSignal;
    public SignalSender levelUpSignal;

    public Quest quest;
    public StringValue latestKilledEnemyName;

    public IntValue currentLVL;
    public IntValue currentXP;


    // Start is called before the first frame update
    void Start()
    {
        playerRigidbody = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        audioSource = GetComponent<AudioSource>();
        originalMaterial = spriteRenderer.material;
        animator = GetComponent<Animator>();

        animator.SetFloat("moveX", 0);
        animator.SetFloat("moveY", 1);

        respawn();

        // respawn just set idle, but the player starts in interact and cannot move or attack until
        // something else sets idle, such as Dialog's hidePopUp.
        currentState = PlayerState.interact;
        quest = null;
    }

    // Update is called once per frame
    void Update()
    {
        change = Vector3.zero;
        change.x = Input.GetAxisRaw("Horizontal");
        change.y = Input.GetAxisRaw("Vertical");

        if (Input.GetButtonDown("attack")
            && currentState != PlayerState.attack
            && currentState != PlayerState.interact
            && currentState != PlayerState.stagger
        )
        {
            StartCoroutine(AttackCo());
        }
        else if (currentState == PlayerState.walk || currentState == PlayerState.idle)
        {
            if(currentState != PlayerState.attack)
                 UpdateAnimationAndMove();
        }

        if (Input.GetKey(KeyCode.Escape))
        {
            Application.Quit();
        }

    }

    /// <summary>
    /// The attacking flag stays on for one frame to fire the animation. The attack state then
    /// blocks movement and new attacks for about half a second.
    /// </summary>
    private IEnumerator AttackCo()
    {
        animator.SetBool("attacking",true);
        audioSource.PlayOneShot(sounds[0]);
        currentState = PlayerState.attack;
        yield return null;
        animator.SetBool("attacking", false);
        yield return new WaitForSeconds(.5f);
        currentState = PlayerState.walk;
    }

    private void UpdateAnimationAndMove() {
        if (change != Vector3.zero) {
            MovePlayer();

                animator.SetFloat("moveX", change.x);
                animator.SetFloat("moveY", change.y);
                animator.SetBool("moving", true);
        }
        else {
            animator.SetBool("moving", false);
        }
    }

    private void MovePlayer() {
        // Normalizing keeps diagonal speed equal to straight speed.
        playerRigidbody.MovePosition(
        transform.position + change.normalized * walkingSpeed * Time.deltaTime
        );
    }

    public void TakeHit(float knockbackTime, float damage)
    {
        // The cast truncates, so 2.7 damage removes 2 health.
        currentHealth.runtimeValue -= (int)damage;
        healthSignal.Raise();
        if (currentHealth.runtimeValue > 0)
        {
            audioSource.PlayOneShot(sounds[1]);
            StartCoroutine(KnockbackCO(knockbackTime));
        }
        else if(currentHealth.runtimeValue <= 0)
        {
            // On death, freezing the body and setting stagger stop both movement and attacks;
            // respawn lifts the freeze.
            gameOverSignal.Raise();
            playerRigidbody.constraints = RigidbodyConstraints2D.FreezeAll;
            currentState = PlayerState.stagger;
        }
    }

    private IEnumerator KnockbackCO(float knockbackTime)
    {
        if (playerRigidbody != null)
        {
            spriteRenderer.material = flashMaterial;
            yield return new WaitForSeconds(knockbackTime);
            spriteRenderer.material = originalMaterial;
            // Zeroing velocity ends the knockback slide; the final constraints value lets the body
            // move again with rotation locked.
            playerRigidbody.velocity = Vector2.zero;
            playerRigidbody.constraints = RigidbodyConstraints2D.FreezeAll;
            playerRigidbody.constraints = RigidbodyConstraints2D.FreezeRotation;

            currentState = PlayerState.idle;
        }
    }

    public void enemyKilled()
    {
        if(quest != null)
        {
            
            // latestKilledEnemyName must already hold the killed enemy's name before this is
            // called.
            quest.UpdateQuestValue(latestKilledEnemyName.runtimeValue);
            if (quest.GoalIsReached())
            {
                if(quest.requiredEntity == "King")
                {
                    // Finishing a King quest ends the game, and the reward is still granted.
                    gameOverSignal.Raise();
                }
                giveXP(quest.experienceReward);
                quest.Complete();
                quest = null;
            }
            questSignal.Raise();
        }
        else
        {
            // Without a quest, each kill gives a flat 10 XP.
            giveXP(10); 
            questSignal.Raise();
        }
    }

    public void giveXP(int XP)
    {
        // Example: 90 XP + 230 gives 320, so 3 levels and a remainder of 20. The counter is reset,
        // then the recursive call adds the 20 through the else branch, since the remainder is
        // below 100.
        if (currentXP.runtimeValue + XP >= 100)
        {
            int currentStatPoints = (currentXP.runtimeValue + XP) / 100;
            currentLVL.runtimeValue += currentStatPoints;
            improveStats(currentStatPoints);
            int remainingXP = (currentXP.runtimeValue + XP) % 100;
            currentXP.runtimeValue = 0;
            
            giveXP(remainingXP);
        }
        else
        {
            currentXP.runtimeValue += XP;
        }
    }

    public void improveStats(int newStatPoints)
    {
        if(newStatPoints > 0)
        {
            // Parities differ: health grows; they match: damage grows. Points therefore alternate.
            // Health 10 and damage 5 go to 11/5, then 11/6, then 12/6.
            if ((maxHealth.runtimeValue % 2 == 0 && currentDamage.runtimeValue % 2 == 1) ||
                (maxHealth.runtimeValue % 2 == 1 && currentDamage.runtimeValue % 2 == 0)
            )
            {
                Debug.Log("MaxHealthIncresed");
                maxHealth.runtimeValue += 1;
                newStatPoints -= 1;
                improveStats(newStatPoints);
            }
            else if ((maxHealth.runtimeValue % 2 == 0 && currentDamage.runtimeValue % 2 == 0) ||
                (maxHealth.runtimeValue % 2 == 1 && currentDamage.runtimeValue % 2 == 1)
            )
            {
                Debug.Log("MaxDamageIncresed");
                currentDamage.runtimeValue += 1;
                newStatPoints -= 1;
                improveStats(newStatPoints);
            }
            // This runs in every recursive call that had points, so n points refill health and
            // raise both signals n times.
            currentHealth.runtimeValue = maxHealth.runtimeValue;
            healthSignal.Raise();
            levelUpSignal.Raise();
        }

    }

    public void updatePopUp()
    {
        popUp.SetActive(!popUp.activeInHierarchy);
    }

    public void respawn()
    {
        playerRigidbody.constraints = RigidbodyConstraints2D.FreezeRotation;
        currentHealth.runtimeValue = maxHealth.runtimeValue;
        currentState = PlayerState.idle;
        healthSignal.Raise();
        // Every respawn puts the player back at the fixed position (8, -1).
        playerRigidbody.position = new Vector2(8f,-1f);
    }
}
