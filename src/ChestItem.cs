/// <summary>
/// Serializable per-chest flags; Boot marks only Art Chest as artwork.
/// </summary>
[System.Serializable]
public class ChestItem {
	public string name;
	public bool unlocked;
	public bool owned;
	public bool artwork;
}
