/*
 * Passes display name, player ID and avatar URL straight to the base profile, and only code in the
 * same assembly can create one.
 */
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi.Multiplayer
{
	public class Player : PlayGamesUserProfile
	{
		internal Player(string displayName, string playerId, string avatarUrl) : base(displayName, playerId, avatarUrl)
		{
		}
	}
}
