/// <summary>
/// The values are child indices of the sports field, so they run from 0 without gaps.
/// </summary>
public enum SportsFieldType {
	AMERICAN_FOOTBALL
}
