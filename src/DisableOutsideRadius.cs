using UnityEngine;

///////\\\\\\\
// DISABLE OUTSIDE RADIUS
// Disable parent object if player is out of range ( always place script on parent without any components )
///////\\\\\\\

[RequireComponent( typeof (SphereCollider))]
public class DisableOutsideRadius : MonoBehaviour {
	public float minimumRadius = 28;
	public bool doNotDeactivate;
	bool doDeactivateOnce;
	
	private GameObject target;
	private SphereCollider sphereCollider;
	private float activeRadius;
	private float deactiveRadius;
	
	private Transform myTransform;
	
	private bool isEnabled;
	private bool doReset;
	
	private string[] messages;
	
	
	void Start () {
		if ( transform.parent == null || transform.parent.gameObject == null ) {
			Destroy(this);
			return; 
		}
		
		myTransform = transform;
		
		target = transform.parent.gameObject;
		
		sphereCollider = GetComponent<SphereCollider>();
		
		activeRadius = sphereCollider.radius;
		// A radius of exactly 24 is taken as unset and replaced by minimumRadius.
		if ( activeRadius == 24 ) { //set minimum default
			activeRadius = minimumRadius;
		}
		// Switching off needs 10% more distance than switching on, so standing near the edge does
		// not toggle it every frame, e.g. 28 on, 30.8 off.
		deactiveRadius = activeRadius * 1.1f;
		
		messages = new string[2];
		
		Disable();
	}
	
	void Update () {
		if ( isEnabled ) {
			// With doNotDeactivate set, the object only switches off after a reset has asked for
			// it once.
			if ( !doNotDeactivate || doDeactivateOnce ) {
				if ( ( LevelManager.Instance.playerTransform.position - myTransform.position ).magnitude > deactiveRadius ) {
					Disable();
				}
			}
		}
		else {
			if ( ( LevelManager.Instance.playerTransform.position - myTransform.position ).magnitude < activeRadius ) {
				Enable();
			}
		}
	}	


	/// <summary>
	/// The parent is moved under this object and switched off, while this object stays active to
	/// keep checking distance.
	/// </summary>
	public void Disable () {		
		doDeactivateOnce = false;
		
		isEnabled = false;
		
		//move child away from parent to avoid disabling everything
		transform.parent = target.transform.parent;
		

		//ATM changing parent is much more effecient memory wise and better OnDisable handling	
		target.transform.parent = this.transform;
		target.SetActive( false );
	}
	
	void Enable() {
		isEnabled = true;
	
		// The parent is put back in its old place before this object goes back under it.
		target.transform.parent = transform.parent;
		target.SetActive( true );
		
		//move child back
		transform.parent = target.transform;
		
		//notify enemy that its been enabled
		if ( doReset ) {
			doReset = false;
			target.BroadcastMessage( "OnReset", SendMessageOptions.DontRequireReceiver );
		}
		
		//notify enemy for incoming messages if any
		for( int i=0; i<messages.Length; i++ ) {
			if ( messages[ i ] != null ) {
				target.BroadcastMessage( "OnMessage", messages[ i ], SendMessageOptions.DontRequireReceiver );
				messages[ i ] = null;
			}
		}
	}
	
	void OnReset() {
		if ( !isEnabled ) {	//notify to enemy that has been enabled
			doReset = true;
		}
		else if ( doNotDeactivate ) {	//do enemy reset manually
			if ( ( LevelManager.Instance.playerTransform.position - myTransform.position ).magnitude > deactiveRadius ) {	//don't do this each time player enters, only once
				doDeactivateOnce = true;
			}
		}
	}
	
	void OnMessage( string message ) {
		if ( isEnabled ) return;
		//add message to array
		for ( int i=0; i<messages.Length; i++ ) {
			if ( messages[ i ] == null ) {
				messages[ i ] = message;
				break;
			}
		}
	}
}
