using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Default order is weighted random by stage; when true, blocks and encounters are handed out in
/// list order instead.
/// </summary>
public class FlyingLevel : MonoBehaviour {
	public bool linearOrder = false;
	private int currentBlockIndex = 0;
	private int currentEncounterIndex = 0;
	
	public AudioClip music = null;

	public GameObject skyPrefab;
	public GameObject chaserPrefab;
	public GameObject capturePrefab;
	/// <summary>
	/// Number of times the frequency table is cycled through over the length of the level.
	/// </summary>
	public int frequencyPeriods;		// As we go through the level, how many times should the frequency table be used?

	public List<NavBlock> navBlocks = new List<NavBlock>();

	public List<NavBlock> navBlocksNormal;
	public List<NavBlock> navBlocksStraight = new List<NavBlock>();
	public List<NavBlock> navBlocksCargoDrop = new List<NavBlock>();
	public List<int> navBlocksFreqTotal = new List<int>();
	public List<int> navBlocksStraightFreqTotal = new List<int>();
	
	public List<Encounter> encounters = new List<Encounter>();
	public List<int> encountersFreqTotal = new List<int>();
	
	public void Init() {
		// Select the normal nav blocks 
		navBlocksNormal = new List<NavBlock>(navBlocks);
		navBlocksStraight.Clear();
		navBlocksCargoDrop.Clear();
		
		// Remove special nav blocks from normal group
		for (int i=0; i<navBlocksNormal.Count; i++) {
			NavigationBlock nb = navBlocksNormal[i].go.GetComponent<NavigationBlock>();
			if (nb.isCargoDrop) {
				navBlocksCargoDrop.Insert(navBlocksCargoDrop.Count, navBlocksNormal[i]);
				navBlocksNormal.RemoveAt(i);
				// Step back after RemoveAt so the element that slid into slot i is not skipped.
				i--;
			} else if (nb.isStraight) {
				 navBlocksStraight.Insert(navBlocksStraight.Count, navBlocksNormal[i]);
			}
		}
		
		currentBlockIndex = 0;
	}
	
	public void AddNavBlock() {
		NavBlock nb = new NavBlock();
	    navBlocks.Insert(navBlocks.Count, nb);
	}
	
    public void DeleteNavBlock(int i) {
		navBlocks.RemoveAt(i);
    }

	public GameObject GetRandomNavBlock(int stage) {
		if (linearOrder) {
			int index = currentBlockIndex;
			currentBlockIndex++;
			// An enemy-encounter block is passed over, taking the one after it instead.
			if (navBlocks[index].go.GetComponent<NavigationBlock>().isEnemyEncounter) {
				index = currentBlockIndex;
				currentBlockIndex++;		
			}	
			// Reaching the end of the list resets the index; an index past the last block returns
			// null, which marks the end of a pass.
			if (currentBlockIndex >= navBlocks.Count) {
				currentBlockIndex = 0;
				if (index >= navBlocks.Count) {
					return null;
				}
			}
			return navBlocks[index].go;
		}
		 
		int sum = 0;
		// Weighted pick over [0, total). With frequencies 3 and 1 and a total of 4, n = 0..2 gives
		// the first block and n = 3 the second. The total must equal the sum of frequency[stage]
		// over navBlocksNormal; a larger total falls through to the fallback.
		int n = Random.Range(0,navBlocksFreqTotal[stage]);
		for (int i=0; i < navBlocksNormal.Count; i++) {
			sum += navBlocksNormal[i].frequency[stage];
			if (n < sum) {
				return navBlocksNormal[i].go;
			}		
		}
		
		// Catch any errors, return the default prefab/user control the first nav block
		return navBlocks[0].go;
	}
	
	public GameObject GetRandomNavBlockStraight(int stage) {
		int sum = 0;
		int n = Random.Range(0,navBlocksStraightFreqTotal[stage]);
		for (int i=0; i < navBlocksStraight.Count; i++) {
			sum += navBlocksStraight[i].frequency[stage];
			if (n < sum) {
				return navBlocksStraight[i].go;
			}		
		}
		
		// Catch any errors, return the default prefab/user control the first nav block
		return navBlocksStraight[0].go;
	}
	
	public GameObject GetRandomNavBlockCargoDrop() {
		// Uniform pick; the cargo-drop list must hold at least one block.
		int n = Random.Range(0,navBlocksCargoDrop.Count);
		
		return navBlocksCargoDrop[n].go;
	}
	
	public void AddEncounter() {
		Encounter e = new Encounter(); 
	    encounters.Insert(encounters.Count, e);
	}
	
    public void DeleteEncounter(int i) {
		encounters.RemoveAt(i);
    }
    
    public GameObject GetRandomEncounter(int stage) {
		// Unlike blocks, encounters wrap around without returning null.
		if (linearOrder && encounters.Count > 0) {
			int index = currentEncounterIndex;
			currentEncounterIndex++;
			if (currentEncounterIndex >= encounters.Count) {
				currentEncounterIndex = 0;
			}			
			return encounters[index].go;
		}
		 
		int sum = 0;
		int n = Random.Range(0,encountersFreqTotal[stage]);
		for (int i=0; i < encounters.Count; i++) {
			sum += encounters[i].frequency[stage];
			if (n < sum) {
				return encounters[i].go;
			}		
		}
		
		// Catch any errors, return null
		return null;
	}
	
	


}
