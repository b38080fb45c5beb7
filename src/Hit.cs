/*
 * Applies knockback and damage when this object's trigger touches an enemy, or the player's
 * trigger collider. Contacts where both this object and the target are enemies are ignored. The
 * push runs from this object toward the target, is scaled by knockbackThrust and is applied as an
 * impulse. The target's controller is then put into stagger and handed knockbackTime and damage.
 */
using UnityEngine;

public class Hit : MonoBehaviour
{
    public FloatValue knockbackThrust;
    public float knockbackTime;
    public FloatValue damage;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        // Enemies match on any collider, the player only on its trigger collider.
        if (collider.gameObject.CompareTag("Enemy") || 
            (collider.gameObject.CompareTag("Player") && collider.isTrigger)
        )
        {
            if(collider.gameObject.CompareTag("Enemy") && gameObject.CompareTag("Enemy"))
            {
                //nothing happens if enemy hits enemy
                return;
            }
            Rigidbody2D hitObject = collider.GetComponent<Rigidbody2D>();
            if (hitObject != null)
            {
                // Example: attacker at (0,0), target at (3,4), thrust 5 gives normalized (0.6,0.8)
                // and an impulse of (3,4).
                Vector2 direction = hitObject.transform.position - transform.position;
                direction = direction.normalized * knockbackThrust.runtimeValue;
                hitObject.AddForce(direction, ForceMode2D.Impulse);
                // A non-trigger enemy collider is only pushed; only the enemy's trigger collider
                // takes damage.
                if (collider.gameObject.CompareTag("Enemy") && collider.isTrigger)
                {
                    //enemy state is stagger
                    hitObject.GetComponent<EnemyController>().currentState = EnemyState.stagger;
                    collider.GetComponent<EnemyController>().TakeHit(hitObject, knockbackTime, damage.runtimeValue);
                }
                // Skipping an already staggered player gives invulnerability until KnockbackCO
                // sets idle again.
                if (collider.gameObject.CompareTag("Player") && collider.isTrigger && collider.GetComponent<PlayerController>().currentState != PlayerState.stagger)
                {
                    //player state is stagger
                    hitObject.GetComponent<PlayerController>().currentState = PlayerState.stagger;
                    collider.GetComponent<PlayerController>().TakeHit(knockbackTime, damage.runtimeValue);
                }

                
            }
        }
    }
}
