/// <summary>
/// A lock named by key: the required count against how many are owned.
/// </summary>
[System.Serializable]
public class KeyLock {
	public string name;
	public int required;
	public int owned;
}
