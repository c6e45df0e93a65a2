/// <summary>
/// How a countdown was skipped; SkipTimeScreen passes it with the skipped time.
/// </summary>
public enum SkipTimeMethod {
	Caps,
	VideoAd
}
