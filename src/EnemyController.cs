/*
 * Drives an enemy toward the object tagged "Player" and makes it attack or patrol. Each physics
 * step, CheckDistance compares the distance to that target against chaseRadius and attackRadius.
 * Within chase range it walks toward the player, and melee enemies start AttackCO. Outside that
 * range it either puts the animator to sleep or walks the patrol points in a loop. TakeHit is the
 * public damage entry point: it starts a flash-and-knockback coroutine and subtracts health, and
 * at zero health it raises signals and deactivates the object. currentState is shared between the
 * physics step and both coroutines, and it gates whether chasing can happen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum EnemyState {
    idle,
    walk,
    attack,
    stagger
}

public class EnemyController : MonoBehaviour
{
    public EnemyState currentState;

    public bool isEnemyPatroling;
    private int currentPoint;
    public Transform[] patrolingPath; 
    private Transform currentGoal;
    private Rigidbody2D enemyRigidbody;
    private SpriteRenderer spriteRenderer;
    private Material originalMaterial;
    
    public bool meleeEnemy;

    public string enemyName;
    public float health;
    public float moveSpeed;
    public float chaseRadius;
    public float attackRadius;

    public StringValue latestKilledEnemyName;
    public SignalSender enemyDeathSignal;
    public SignalSender enemyHitSignal;

    private Animator enemyAnimator;
    public GameObject deathEffect;
    public Material flashMaterial;
    private Transform target; 

    // Start is called before the first frame update
    void Start()
    {   
        currentState = EnemyState.idle;
        enemyRigidbody = GetComponent<Rigidbody2D>();
        enemyAnimator = GetComponent<Animator>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        originalMaterial = spriteRenderer.material;
        // The scene needs an object tagged "Player" when Start runs, because every later distance
        // check reads target.
        target = GameObject.FindWithTag("Player").transform;
        enemyAnimator.SetBool("wakeUp", true);
    }

    private void FixedUpdate() {
        CheckDistance();
    }

    private void CheckDistance() {
        if (Vector2.Distance(target.position, transform.position) <= chaseRadius ) {
            //Chase
            if (currentState == EnemyState.idle || currentState == EnemyState.walk && currentState != EnemyState.stagger) {
                if (Vector2.Distance(target.position, transform.position) > attackRadius) {

                    // Here Time.deltaTime is the fixed step, so moveSpeed 4 with a 0.02 s step
                    // moves 0.08 units per call. MoveTowards never overshoots the player.
                    Vector3 temp = Vector3.MoveTowards(transform.position, target.position, moveSpeed * Time.deltaTime);
                    ChangeAnimation(temp - transform.position);
                    enemyRigidbody.MovePosition(temp);
                    ChangeState(EnemyState.walk);
                    enemyAnimator.SetBool("wakeUp", true);
                }

                // AttackCO sets the state to attack before its first yield. The check above then
                // blocks restarting it until its 1.1 s wait ends and the state returns to walk.
                if (meleeEnemy && Vector2.Distance(target.position, transform.position) <= attackRadius) {
                    StartCoroutine(AttackCO());
                }

            }
        } 
        else if (Vector2.Distance(target.position, transform.position) > chaseRadius) {
            if (!isEnemyPatroling) {
                enemyAnimator.SetBool("wakeUp", false);
            }
            else {
                // Patrolling requires a non-empty patrolingPath. A point counts as reached within
                // 0.1 units, and then the next point is chosen.
                if (Vector3.Distance(transform.position, patrolingPath[currentPoint].position) > .1f) {
                    Vector3 temp = Vector3.MoveTowards(transform.position, patrolingPath[currentPoint].position, moveSpeed * Time.deltaTime);
                    ChangeAnimation(temp - transform.position);
                    enemyRigidbody.MovePosition(temp);
                }
                else {
                    changePathGoal();
                }
            }
        }
    }

    /// <summary>
    /// Advances the patrol index and wraps to zero after the last point, so a three-point path
    /// visits 0, 1, 2, 0.
    /// </summary>
    private void changePathGoal() {
        if (currentPoint == patrolingPath.Length - 1) {
            currentPoint = 0;
            currentGoal = patrolingPath[0];
        }
        else {
            currentPoint += 1;
            currentGoal = patrolingPath[currentPoint];
        }
    }

    private void ChangeState (EnemyState newState) {
        if (currentState != newState) {
            currentState = newState;
        }
    }

    private void SetAnimFloat (Vector2 setVector) {
        enemyAnimator.SetFloat("moveX", setVector.x);
        enemyAnimator.SetFloat("moveY", setVector.y);
    }
    
    /// <summary>
    /// Snaps movement to the dominant axis, so (0.05, -0.02) sets (1, 0). When both magnitudes are
    /// equal, including zero, the animator parameters are left unchanged.
    /// </summary>
    private void ChangeAnimation (Vector2 direction) {
        if (Mathf.Abs (direction.x) > Mathf.Abs (direction.y)) {
            if (direction.x > 0) {
                SetAnimFloat(Vector2.right);
            }
            else if (direction.x < 0) {
                SetAnimFloat(Vector2.left);
            }
        } else if (Mathf.Abs(direction.x) < Mathf.Abs(direction.y)) {
            if (direction.y > 0) {
                SetAnimFloat(Vector2.up);
            }
            else if (direction.y < 0) {
                SetAnimFloat(Vector2.down);
            }
        }
    }

    private void TakeDamage (float damage) {
        health -= damage;
        // The hit signal is raised before the death check, so it also fires on the killing blow.
        enemyHitSignal.Raise();
        if (health <= 0) {
            // The name is stored before the death signal is raised, so listeners can read the
            // latest kill.
            latestKilledEnemyName.runtimeValue = enemyName;
            DeathEffect();
            enemyDeathSignal.Raise();
            // Deactivating the object stops its running coroutines.
            this.gameObject.SetActive(false);
        }
    }

    private void DeathEffect() {
        if (deathEffect != null) {
            GameObject effect = Instantiate (deathEffect, transform.position, Quaternion.identity);
            Destroy (effect, .8f);
        }
    }

    public void TakeHit (Rigidbody2D hitRigidbody, float knockbackTime, float damage) {
        StartCoroutine(KnockbackCO(hitRigidbody, knockbackTime));
        TakeDamage (damage);
    }

    /// <summary>
    /// A null rigidbody skips the whole effect, including the flash. Otherwise, after the wait, the
    /// material is restored, velocity is zeroed and the state returns to idle, which allows chasing
    /// again.
    /// </summary>
    private IEnumerator KnockbackCO (Rigidbody2D hitRigidbody, float knockbackTime) {
        if (hitRigidbody != null) {
            spriteRenderer.material = flashMaterial;
            yield return new WaitForSeconds (knockbackTime);
            spriteRenderer.material = originalMaterial;
            hitRigidbody.velocity = Vector2.zero;
            currentState = EnemyState.idle;
        }
    }

    private IEnumerator AttackCO () {
        currentState = EnemyState.attack;
        enemyAnimator.SetBool("attack", true);
        yield return new WaitForSeconds (1.1f);
        currentState = EnemyState.walk;
        enemyAnimator.SetBool("attack", false);
    }

}
