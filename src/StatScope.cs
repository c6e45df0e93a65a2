/// <summary>
/// The lifetimes a stat is tracked over; a stat can have several, one bit each.
/// </summary>
[System.Flags]
public enum StatScope {
	Daily = 1,
	Session = 2,
	Lifetime = 4
}
