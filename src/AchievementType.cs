/// <summary>
/// Three achievement kinds: incremental over a lifetime, incremental per session, and absolute.
/// </summary>
public enum AchievementType {
	Incremental_Lifetime,
	Incremental_Session,
	Absolute
}
