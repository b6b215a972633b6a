/// <summary>
/// Look modes for a path: none, along the path, or aimed at a path, point or target.
/// </summary>
public enum ORLookMode { None, OrientToPath, Path, Point, Target }
