/// <summary>
/// Whether a path point is given as a raw position or as a Transform.
/// </summary>
public enum ORPointType { Vector3, Transform }
