using UnityEngine;

/// <summary>
/// A floating number in a TextMesh, coloured through its renderer's material: it rises, fades out
/// over lifetime and destroys itself.
/// </summary>
public class PopupValue : MonoBehaviour {
	public float riseSpeed = 1f;
	public float lifetime = 1f;
	TextMesh textMesh;
	Material material;
	float timer;
	
	public string text {
		get { return textMesh.text; }
		set { textMesh.text = value; }
	}
	
	public Color color {
		get { return material.color; }
		set { material.color = value; }
	}
	
	void Awake() {
		textMesh = GetComponentInChildren<TextMesh>();
		material = textMesh.renderer.material;
	}
	
	void Update() {
		timer += Time.deltaTime;
		transform.position += Vector3.up * riseSpeed * Time.deltaTime;
		Color c = material.color;
		c.a = Mathf.Clamp01(1f - timer / lifetime);
		material.color = c;
		if (timer >= lifetime) {
			Destroy(gameObject);
		}
	}
}
