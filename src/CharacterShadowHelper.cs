using UnityEngine;

// attached to child gameObject
// because Camera.onPreCull/onPostRender messages are only sent to the gameObject
// to which the Camera component is attached.
//-----------------------------------------------------------------------------
[AddComponentMenu("")]
public class CharacterShadowHelper : MonoBehaviour
{
    /// <summary>
    /// Forwards camera callbacks to the CharacterShadow on the parent; the parent must have one or
    /// this throws.
    /// </summary>
    void OnPreCull()
    {
        CharacterShadow shadow = (CharacterShadow)transform.parent.GetComponent(typeof(CharacterShadow));
        shadow.OnPreCull();
    }

    void OnPostRender()
    {
        CharacterShadow shadow = (CharacterShadow)transform.parent.GetComponent(typeof(CharacterShadow));
        shadow.OnPostRender();
    }
}  // end class CharacterShadowHelper
