/*
 * Ties a tombstone to the Cain boss. While sigils are active, it shows an attract effect and sits
 * on the Enemy layer; otherwise it uses layer 0. Each frame it copies Cain's health into its own.
 * A hit during active sigils copies its health back into Cain, refreshes the health bar and plays
 * a random hit sound.
 */
using UnityEngine;

//////////////////////////////////////////////////
// Cain Tombstone Object - Manages tombstone effects
//////////////////////////////////////////////////

public class CainTombstone : MonoBehaviour {
	
	public GameObject attractEffect;
	public Cain cainObj;

	LayerMask enemyLayer;
	
	public AudioClip[] hitSfx;
	
	HealthController myHealth;
	HealthController cainHealth;
	
	
	void Start() {
		enemyLayer = LayerMask.NameToLayer("Enemy");
		myHealth = GetComponent<HealthController>();
	}
	
	void Update() {
		if ( cainObj != null ) {
			if ( cainObj.sigilsActivated ) {
				if ( attractEffect.activeSelf == false ) {
					attractEffect.SetActive( true );
				}
				
				gameObject.layer = enemyLayer;
			}
			else {
				if ( attractEffect.activeSelf == true ) {
					attractEffect.SetActive( false );
				}
				
				gameObject.layer = 0;
			}
			
			cainHealth = cainObj.GetComponent<HealthController>();
			
			myHealth.health = cainHealth.health;
		}
	}
	
	void OnGotHit( RayAndHit rayAndHit ) {
		cainObj = Cain.Instance;
		if ( cainObj != null ) {
			
			if ( cainObj.sigilsActivated ) {
				
				// Health is floored at 1, so a hit here cannot bring Cain to zero.
				if ( myHealth.health <= 0 ) {
					myHealth.health = 1;
				}
				
				cainHealth = cainObj.GetComponent<HealthController>();
				
				cainHealth.health = myHealth.health;
				
				cainObj.restoreHealthValue = cainHealth.health;
				
				LevelManager.Instance.ShowEnemyHealth( cainObj.enemyName, cainHealth.health / cainHealth.maxHealth );
				
				AudioManager.Instance.PlaySnd( hitSfx[ Random.Range(0, hitSfx.Length) ]);
			}

		}
	}
}
