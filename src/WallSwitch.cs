/*
 * Under a navigation block, picks lock 2 or 3 by the parity of the block depth and clears it, e.g.
 * depth 5 gives lock 3. The player entering the trigger sets that lock's required count back to
 * one.
 */
using UnityEngine;

public class WallSwitch : MonoBehaviour {
	NavigationBlock parentBlock;
	public int keyForLock = -1;

	void Start () {
		parentBlock = transform.root.GetComponent<NavigationBlock>();
		if (parentBlock!=null) {
			keyForLock = 2+(parentBlock.blockDepth&1);
			LevelManager.Instance.currentLevel.keyLocks[keyForLock].required=0;
		}
	}
	
	void OnTriggerEnter(Collider other) {
		if (other.transform.tag != "Player")
			return;

		LevelManager.Instance.currentLevel.keyLocks[keyForLock].required=1;
	}
}
