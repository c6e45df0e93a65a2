// Stand-in for the parts of the Google Play Games plugin that src's two copied plugin files name
// (not served): the player profile base class (nothing reads its values) and the response status.
namespace GooglePlayGames
{
	public class PlayGamesUserProfile
	{
		protected PlayGamesUserProfile(string displayName, string playerId, string avatarUrl)
		{
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	// Success values are positive, failures negative.
	public enum ResponseStatus
	{
		Success = 1,
		InternalError = -2
	}
}
