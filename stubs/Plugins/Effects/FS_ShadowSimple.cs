// A plain stand-in for the Fast Shadows blob shadow (FS_ShadowSimple), written from the game's callers; not the
// vendor's code. Nothing is drawn; enabled (from Behaviour) says whether the shadow shows.
using UnityEngine;

public class FS_ShadowSimple : MonoBehaviour
{
}
