using UnityEngine;

public class RandomScale : MonoBehaviour
{
   private Transform myTransform;
   private float delayTimer;
   public float minScale = 1.7f;
   public float maxScale = 2f;
   public float minDelay = 0.1f;
   public float maxDelay = 0.3f;

	void Start ()
    {
       // Caches the Transform once so each rescale reuses it.
       myTransform = transform;
	}

	void Update ()
    {
	   // The timer starts at zero, so the first Update rescales immediately and then waits a
	   // random 0.1 to 0.3 seconds by default.
	   if(delayTimer > 0)
       {
          delayTimer -= Time.deltaTime;
       }
       else
       {
          delayTimer = Random.Range(minDelay, maxDelay);
          float randomScale = Random.Range(minScale, maxScale);
          // The same value on all three axes keeps proportions uniform.
          myTransform.localScale = new Vector3(randomScale, randomScale, randomScale);
       }
	}
}
