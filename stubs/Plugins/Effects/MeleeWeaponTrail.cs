// A plain stand-in for the MeleeWeaponTrail sword trail, written from the game's callers; not the vendor's code.
// Nothing is drawn; Emit says whether the trail is being laid.
using UnityEngine;

public class MeleeWeaponTrail : MonoBehaviour
{
	[SerializeField]
	bool _emit = true;

	public bool Emit
	{
		get { return _emit; }
		set { _emit = value; }
	}
}
