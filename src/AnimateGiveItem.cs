/*
 * Spawns random item drops tied to the named child animation, then removes this component. With
 * onAnimDone false, items spawn on the first frame the clip is seen playing; with it true, they
 * wait until the clip stops. Each item entry makes its own roll for chance, count, scattered
 * position and launch force.
 */
using UnityEngine;

public class AnimateGiveItem : MonoBehaviour {
	Animation myAnimation;
	bool hasPlayed								=	false;
	public bool onAnimDone						=	false;
	public string animName;
	public GameObject[] items;
	public int[] itemsChance;
	public int[] itemsMin;
	public int[] itemsMax;
	public Vector3 offset;

	public float horzForceMin					=	-75;
	public float horzForceMax					=	75;
	public float vertForceMin					=	200;
	public float vertForceMax					=	400;

	public Vector3 randOffset					=	new Vector3(1.0f, 0, 1.0f);
	// Use this for initialization
	void Start () {
		this.myAnimation = (Animation)this.GetComponentInChildren(typeof(Animation));
		// Doubling the range lets the later subtraction of half centre it, so an x of 1 becomes 2
		// and gives offsets from -1 to 1.
		this.randOffset *= 2.0f;

		// If there are fewer chances than items, every item gets a chance of 100. The loop runs
		// once, because the new array matches the item count.
		while (this.itemsChance.Length < this.items.Length)
		{
			this.itemsChance = new int[this.items.Length];
			for (int i = 0; i < this.itemsChance.Length; i++)
				this.itemsChance[i] = 100;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (this.myAnimation.IsPlaying(this.animName) == true)
			this.hasPlayed = true;

		if ((onAnimDone == false && this.hasPlayed == true) || (onAnimDone == true && this.hasPlayed == true && this.myAnimation.IsPlaying(this.animName) == false))
		{
			for (int i = 0; i < this.items.Length; i++)
			{
				// An integer Random.Range excludes its maximum, so the roll is 1 to 99 and a
				// chance of 100 always passes.
				if (this.itemsChance[i] > 0 && UnityEngine.Random.Range(1, 100) <= this.itemsChance[i])
				{
					// The +1 includes the maximum, so min 1 and max 3 yields 1, 2 or 3 copies.
					int number = UnityEngine.Random.Range(this.itemsMin[i], this.itemsMax[i] + 1);
					while (number-- > 0)
					{
						Vector3 myPosition = this.transform.position;
						myPosition.x += UnityEngine.Random.Range(0, this.randOffset.x) - this.randOffset.x*.5f;
						myPosition.y += UnityEngine.Random.Range(0, this.randOffset.y) - this.randOffset.y*.5f;
						myPosition.z += UnityEngine.Random.Range(0, this.randOffset.z) - this.randOffset.z*.5f;
						
						GameObject item = (GameObject)GameObject.Instantiate(this.items[i], myPosition + this.offset, Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.up));
						item.rigidbody.AddForce( new Vector3( UnityEngine.Random.Range(this.horzForceMin, this.horzForceMax), UnityEngine.Random.Range(this.vertForceMin, this.vertForceMax), UnityEngine.Random.Range(-75, 75) ) );
					}
				}
			}
			// Only this component is destroyed, which makes the drop happen once.
			GameObject.Destroy(this);
		}
	}
}
