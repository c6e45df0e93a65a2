/// <summary>
/// Parsed by name from the missions CSV "type" column; the names must match it exactly.
/// </summary>
public enum MissionType {
	Daily,
	Epic,
	LIFETIME_STATS
}
