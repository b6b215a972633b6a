using UnityEngine;

#region HELPER CLASSES

/// <summary>
/// Bundles a navigator, a cue point, its index and a t value so they can be passed as one argument.
/// </summary>
public class ORCuePointParams {
	public UniPathNavigator navigator;
	public ORCuePoint cuePoint;
	public int cuePointIndex;
	public float t;
	
	public ORCuePointParams(UniPathNavigator navigator, ORCuePoint cuePoint, int cuePointIndex, float t) {
		this.navigator = navigator;
		this.cuePoint = cuePoint;
		this.cuePointIndex = cuePointIndex;
		this.t = t;
	}
}

[System.Serializable]
public class ORCuePoint {
	
	#region SERIALIZABLE FIELDS
	
	/// <summary>
	/// Unity serializes these backing fields. The properties wrap them without validation, so t is
	/// stored exactly as given.
	/// </summary>
	[SerializeField]
	private float _t;
	
	[SerializeField]
	private string _name;
	
	[SerializeField]
	private UnityEngine.Object _data;
	
	/// <summary>
	/// Initialize never sets the color, so every constructor keeps green.
	/// </summary>
	[SerializeField]
	private Color _color = Color.green;
	
	#endregion
	
	#region CONSTRUCTORS
	
	/// <summary>
	/// Constructors without a name store string.Empty, not null.
	/// </summary>
	public ORCuePoint() {
		Initialize(0f, string.Empty, null);
	}
	
	public ORCuePoint(float t) {
		Initialize(t, string.Empty, null);
	}
	
	public ORCuePoint(string name) {
		Initialize(0f, name, null);
	}
	
	public ORCuePoint(UnityEngine.Object data) {
		Initialize(0f, string.Empty, data);
	}
	
	public ORCuePoint(float t, string name) {
		Initialize(t, name, null);
	}
	
	public ORCuePoint(float t, UnityEngine.Object data) {
		Initialize(t, string.Empty, data);
	}
	
	#endregion
	
	#region PUBLIC PROPERTIES
	
	/// <summary>
	/// Gets or sets the gizmos color.
	/// </summary>
	/// <value>
	/// The gizmos color.
	/// </value>
	public Color color {
		get { return _color; } 
		set { _color = value; }
	}
	
	/// <summary>
	/// Gets or sets the t percentage.
	/// </summary>
	/// <value>
	/// The t percentage.
	/// </value>
	public float t {
		get { return _t; } 
		set { _t = value; }
	}
	
	/// <summary>
	/// Gets or sets the cue point name.
	/// </summary>
	/// <value>
	/// The cue point name.
	/// </value>
	public string name {
		get { return _name; } 
		set { _name = value; }
	}
	
	
	/// <summary>
	/// Gets or sets the object data.
	/// </summary>
	/// <value>
	/// The data.
	/// </value>
	public UnityEngine.Object data {
		get { return _data; } 
		set { _data = value; }
	}
	
	#endregion
	
	#region PRIVATE METHODS
	
	private void Initialize(float t, string name, UnityEngine.Object data) {
		_t = t;
		_name = name;
		_data = data;
	}
	
	#endregion
}

#endregion
