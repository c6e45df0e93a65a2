/// <summary>
/// Five boat kinds, numbered from zero in declaration order, rowing through yacht.
/// </summary>
public enum BoatType {
	ROWING,
	FISHING,
	CABIN,
	SAILING,
	YACHT
}
