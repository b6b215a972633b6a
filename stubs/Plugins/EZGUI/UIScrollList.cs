// A small replacement for EZ GUI's scroll list (UIScrollList, IUIListObject, UIListItemContainer),
// written from the game's callers; not the vendor's code.
using System.Collections.Generic;
using UnityEngine;

public interface IUIListObject : IUIObject
{
}

public class UIListItemContainer : MonoBehaviour, IUIListObject
{
}

public class UIScrollList : MonoBehaviour
{
	public float itemSpacing = 1f;
	List<IUIListObject> items = new List<IUIListObject>();

	public int Count { get { return items.Count; } }

	public IUIListObject GetItem(int index) { return items[index]; }

	// Clones the prefab under the list, one itemSpacing below the last item.
	public IUIListObject CreateItem(GameObject prefab)
	{
		GameObject go = (GameObject)Instantiate(prefab);
		IUIListObject item = go.GetComponent(typeof(IUIListObject)) as IUIListObject;
		if(item == null)
		{
			Debug.LogError("UIScrollList: prefab " + prefab.name + " has no list item component");
			Destroy(go);
			return null;
		}
		go.transform.parent = transform;
		go.transform.localPosition = new Vector3(0f, -items.Count * itemSpacing, 0f);
		items.Add(item);
		return item;
	}
}
