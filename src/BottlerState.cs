/// <summary>
/// Two bottler states, empty and bottling, marked serializable like DatastoreElementType.
/// </summary>
[System.Serializable]
public enum BottlerState {
	Empty,
	Bottling
}
