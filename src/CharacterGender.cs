/// <summary>
/// Character genders, with None as the zero default and Any as a fourth value.
/// </summary>
public enum CharacterGender {
	None,
	Male,
	Female,
	Any
}
