using UnityEngine;

[System.Serializable]
public class LevelItem {
    public string name;
    public string animName; // Animation if you need to animate the level on the 3D GUI.
    public LocalizedItem[] infos; // Content
    public string functionName; // Function to call when clicked.
    public string keyName; // The key (secret label) this level unlocks and point to.
    public bool unlocked; // The level has the key to unlock it.
    public bool teleportActivated;
    public bool visited; // The player visited that level.
    public bool completed;
    public bool[] sigils; // When closing a level, what are the sigils he found ?
    public bool[] chests; // opened chests
    public bool[] tasks; // when closing a level, what tasks have been accomplished?
    public int[] npcStates;
    public KeyLock[] keyLocks; // Keylocks in the level.
    public KeyLock[] keyLocksBackup;

    public LevelItem() {

    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the sigils, chests, tasks, npcStates, keyLocks and
    /// infos arrays stay shared with the original, and writing into one changes both.
    /// </summary>
    public LevelItem Copy() {
        LevelItem copyInstance = (LevelItem) MemberwiseClone();
        return copyInstance;
    }

    /// <summary>
    /// Returns the entry whose language matches the current game language, or the first entry if
    /// none match. An empty infos array throws at the fallback.
    /// </summary>
    public LocalizedItem GetLocalizedItem() {
        SystemLanguage systemLanguage = GameManager.Instance.currentLanguage;
        foreach (LocalizedItem infoItem in infos) {
            if (infoItem.language==systemLanguage) {
                return infoItem;
            }
        }
        return infos[0];
    }

    public string _prefabLoadingName;
}
