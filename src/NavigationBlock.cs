/*
 * Builds a flight track from path blocks that add their successors ahead of the player and remove
 * themselves behind. On each Update, a block compares its blockDepth with
 * FlyingLevelManager.playerDepth. Once it falls within visibleDepth, it spawns its next blocks,
 * one time only, at the end of its normal, continue, left or right path. Once it is more than
 * retainDepth behind, it destroys itself. Each spawned block gets this block's depth plus one and
 * a link back to it. SetActivePath marks the chain that was taken, so OnDestroy removes only the
 * successors that are not on it.
 */
using UnityEngine;
using System.Collections.Generic;

public class NavigationBlock : MonoBehaviour {

	/// <summary>
	/// Counts the blocks along the chain. CreateBlock sets it to the parent's depth plus one, and
	/// Update compares it with the player's depth.
	/// </summary>
	[HideInInspector]
	public int blockDepth = 0;
	
	/// <summary>
	/// Set by SetActivePath. OnDestroy skips successors that have this flag.
	/// </summary>
	[HideInInspector]
	public bool isActivePath = false;
	
	public bool isEnemyEncounter = false;
	
	public bool isStraight = false;
	
	public bool isCargoDrop = false;
	
	/// <summary>
	/// Makes sure the successors are spawned at most once.
	/// </summary>
	bool createdNextBlock = false;
	
	/// <summary>
	/// Only pathNormal is used when pathLeft and pathRight are both null. Otherwise pathContinue,
	/// pathLeft and pathRight each spawn a block at their end, if they are set.
	/// </summary>
	public UniPath pathNormal = null;
	public UniPath pathLeft = null;
	public UniPath pathLeftFail = null;
	public UniPath pathRight = null;
	public UniPath pathRightFail = null;
	public UniPath pathContinue = null;
	
	[HideInInspector]
	public NavigationBlock blockPrev;
	[HideInInspector]
	public NavigationBlock blockNext;
	[HideInInspector]
	public NavigationBlock blockNextLeft;
	[HideInInspector]
	public NavigationBlock blockNextRight;
	
	FlyingLevelManager flyingLevelManager;
	/// <summary>
	/// Candidate prefabs for the next block, one list per direction. When a list is empty, the
	/// level's pool is used instead.
	/// </summary>
	public List<NavBlock> navBlocks = new List<NavBlock>();
	public List<NavBlock> navBlocksLeft = new List<NavBlock>();
	public List<NavBlock> navBlocksRight = new List<NavBlock>();
	
	public List<BlockObject> animationObjects = new List<BlockObject>();
	
	public List<BlockObject> hiddenObjects = new List<BlockObject>();
	
	/// <summary>
	/// Caches the manager, and Update relies on it being non-null.
	/// </summary>
	void Awake() {
		flyingLevelManager = FlyingLevelManager.Instance;
	}
	
	void Update() {

		// if close to player then add to navigation
		if (!createdNextBlock && blockDepth < (flyingLevelManager.playerDepth + flyingLevelManager.visibleDepth)) {
			// Example: with playerDepth 3 and visibleDepth 4, a block at depth 6 spawns depth 7,
			// and depth 7 waits until playerDepth reaches 4.
			createdNextBlock = true;
			
			if(pathLeft == null && pathRight == null) {
				// A parameter of 1.0 means the end of the path, so the next block joins exactly
				// where this one ends.
				Vector3 blockPos = pathNormal.PointOnPath(1.0f);
				Quaternion blockRot = pathNormal.GetRotationAt(1.0f);
				blockNext = CreateBlock(blockPos, blockRot, Direction.NORMAL);
			} else {
				if(pathContinue != null) {
					Vector3 endPos = pathContinue.PointOnPath(1.0f);
					Quaternion endRot = pathContinue.GetRotationAt(1.0f);
					blockNext = CreateBlock(endPos, endRot, Direction.NORMAL);
				}
				if(pathLeft != null) {
					Vector3 leftPos = pathLeft.PointOnPath(1.0f);
					Quaternion leftRot = pathLeft.GetRotationAt(1.0f);
					blockNextLeft = CreateBlock(leftPos, leftRot, Direction.LEFT);
				}
				if(pathRight != null) {
					Vector3 rightPos = pathRight.PointOnPath(1.0f);
					Quaternion rightRot = pathRight.GetRotationAt(1.0f);
					blockNextRight = CreateBlock(rightPos, rightRot, Direction.RIGHT);
				}
			}
		}
		

		// if beyond retainDepth past player then destroy
		if (blockDepth < (flyingLevelManager.playerDepth - flyingLevelManager.retainDepth)) {
			// Example: with playerDepth 10 and retainDepth 2, blocks below depth 8 are destroyed,
			// and OnDestroy then removes their successors that are not on the active path.
			Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// Chooses a prefab and instantiates it. When flight time has run out, only the first call
	/// returns endBlock, and later calls return null. Otherwise it uses this block's list for the
	/// direction, falling back to the level's pool. If that list is empty, it uses level straight
	/// blocks or the general level pool. It returns null when no prefab is chosen.
	/// </summary>
	NavigationBlock CreateBlock(Vector3 blockPos, Quaternion blockRot, Direction direction) {
		GameObject nextObstacle = null;
			
		if(flyingLevelManager.flightTime <= 0) {
			if(flyingLevelManager.endStarted) {
				nextObstacle = null;
			} else {
				// endStarted belongs to the manager and is shared, so only one end block is
				// created across all branches.
				flyingLevelManager.endStarted = true;
				nextObstacle = flyingLevelManager.endBlock;
			}
			
		} else if((direction == Direction.NORMAL && navBlocks.Count > 0) 
			|| (direction == Direction.LEFT && navBlocksLeft.Count > 0) 
			|| (direction == Direction.RIGHT && navBlocksRight.Count > 0)) {
			
			// The list for this direction is non-empty here, so this returns null only when the
			// chosen entry has no prefab assigned.
			nextObstacle = GetRandomNavBlock(direction, flyingLevelManager.frequencyPeriod);
			
			if(nextObstacle == null) {
				nextObstacle = flyingLevelManager.level.GetRandomNavBlock(flyingLevelManager.frequencyPeriod);
			}
			
			// We will have some blocks without enough frequency of direction set
			if(nextObstacle == null) {
				nextObstacle = flyingLevelManager.level.GetRandomNavBlock(flyingLevelManager.frequencyPeriod);
			}
		} else {

			// While straightStartMin is positive or an encounter is active, a block with no
			// candidate lists of its own is followed by a straight block. Example: with
			// straightStartMin at 3, the first three such blocks spawn straight blocks and count
			// it down to 0.
			if(flyingLevelManager.straightStartMin > 0 || flyingLevelManager.encounterActive) {
				if(navBlocks.Count == 0 && navBlocksLeft.Count == 0 && navBlocksRight.Count == 0) {
					if(flyingLevelManager.straightStartMin > 0) {
						flyingLevelManager.straightStartMin -= 1;
					}
					nextObstacle = flyingLevelManager.level.GetRandomNavBlockStraight(flyingLevelManager.frequencyPeriod);
				} else {
					nextObstacle = flyingLevelManager.level.GetRandomNavBlock(flyingLevelManager.frequencyPeriod);
					// We will have some blocks without enough frequency of direction set
					if(nextObstacle == null) {
						nextObstacle = flyingLevelManager.level.GetRandomNavBlock(flyingLevelManager.frequencyPeriod);
					}
				}
			} else {
				nextObstacle = flyingLevelManager.level.GetRandomNavBlock(flyingLevelManager.frequencyPeriod);
				// We will have some blocks without enough frequency of direction set
				if(nextObstacle == null) {
					nextObstacle = flyingLevelManager.level.GetRandomNavBlock(flyingLevelManager.frequencyPeriod);
				}
			}

		}

		if(nextObstacle != null) {
			GameObject go = Instantiate(nextObstacle, blockPos, blockRot) as GameObject;
			// The prefab must carry a NavigationBlock, or the next line throws.
			NavigationBlock nb = go.GetComponent<NavigationBlock>();
			nb.blockDepth = blockDepth + 1;
			nb.blockPrev = this;
			return nb;
		} else {
			return null;
		}
	}
	
	/// <summary>
	/// Returns a LEFT or RIGHT side-list entry when that list has entries, otherwise a navBlocks
	/// entry, otherwise null. Random.Range excludes its upper bound, so the index runs from 0 to
	/// Count-1.
	/// </summary>
	public GameObject GetRandomNavBlock(Direction direction, int stage) {
		
		// We select based on the direction of the path
		// First we return only navBlocks with the required direction
		
		if(direction == Direction.LEFT && navBlocksLeft.Count > 0) {
			return navBlocksLeft[Random.Range(0, navBlocksLeft.Count)].go;
		} else if(direction == Direction.RIGHT && navBlocksRight.Count > 0) {
			return navBlocksRight[Random.Range(0, navBlocksRight.Count)].go;
		} else if(navBlocks.Count > 0) {
			return navBlocks[Random.Range(0, navBlocks.Count)].go;
		} else {
			return null;
		}
	}
	
	/// <summary>
	/// Follows only blockNext, so the straight chain ahead is marked and the side branches are not.
	/// </summary>
	public void SetActivePath() {
		
		isActivePath = true;
		
		if(blockNext != null) {
			blockNext.SetActivePath();
		}
	}
	
	/// <summary>
	/// Destroying the predecessor runs its OnDestroy, which also removes its successors that are
	/// not on the active path.
	/// </summary>
	public void DestroyPrevious() {
		if(blockPrev != null) {
			Destroy(blockPrev.gameObject);
			blockPrev = null;
		}
	}
	
	/// <summary>
	/// The removal cascades down the chain, because each destroyed successor runs this same method
	/// in turn.
	/// </summary>
	public void OnDestroy() {
		if(blockNext != null) {
			if(!blockNext.isActivePath) {
				Destroy(blockNext.gameObject);
				blockNext = null;
			}
		}
		
		if(blockNextLeft != null) {
			if(!blockNextLeft.isActivePath) {
				Destroy(blockNextLeft.gameObject);
				blockNextLeft = null;
			}
		}
		
		if(blockNextRight != null) {
			if(!blockNextRight.isActivePath) {
				Destroy(blockNextRight.gameObject);
				blockNextRight = null;
			}
		}
	}
	
	public void AddNavBlock() {
		NavBlock navBlock = new NavBlock();
		// Inserting at Count appends a blank entry. The matching Delete methods throw for an
		// out-of-range index.
		navBlocks.Insert(navBlocks.Count, navBlock);
	}
	
	public void DeleteNavBlock(int i) {
		navBlocks.RemoveAt(i);
	}
	
	public void AddNavBlockLeft() {
		NavBlock navBlock = new NavBlock();
		navBlocksLeft.Insert(navBlocksLeft.Count, navBlock);
	}
	
	public void DeleteNavBlockLeft(int i) {
		navBlocksLeft.RemoveAt(i);
	}
	
	public void AddNavBlockRight() {
		NavBlock navBlock = new NavBlock();
		navBlocksRight.Insert(navBlocksRight.Count, navBlock);
	}
	
	public void DeleteNavBlockRight(int i) {
		navBlocksRight.RemoveAt(i);
	}
	
	public void AddAnimationObject() {
		BlockObject blockObject = new BlockObject();
		animationObjects.Insert(animationObjects.Count, blockObject);
	}
	
	public void DeleteAnimationObject(int i) {
		animationObjects.RemoveAt(i);
	}
	
	public void AddHiddenObject() {
		BlockObject blockObject = new BlockObject();
		hiddenObjects.Insert(hiddenObjects.Count, blockObject);
	}
	
	public void DeleteHiddenObject(int i) {
		hiddenObjects.RemoveAt(i);
	}
	
	public void SetAnimationObjectsState(bool state) {
		foreach(BlockObject block in animationObjects) {
			if(state) {
				// Each entry's object must have a legacy Animation component.
				block.go.animation.Play();
			} else {
				block.go.animation.Stop();
			}
		}
	}
	
	public void SetHiddenObjectsState(bool state) {
		foreach(BlockObject block in hiddenObjects) {
			// Only changes whether the object is drawn. Other components stay as they are.
			block.go.renderer.enabled = state;
		}
	}
	
	/// <summary>
	/// Selects which candidate list CreateBlock and GetRandomNavBlock read from.
	/// </summary>
	public enum Direction {NORMAL, LEFT, RIGHT}
}
