/// <summary>
/// Serializable tag naming the stored type of a datastore element: float, int or string.
/// </summary>
[System.Serializable]
public enum DatastoreElementType {
	Float,
	Int,
	String
}
