/// <summary>
/// Two character kinds, PUB as 0 and BREWHOUSE as 1.
/// </summary>
public enum CharacterType {
	PUB,
	BREWHOUSE,
}
