// Stand-in for Unity's social API (UnityEngine.Social, UnityEngine.SocialPlatforms and its Game
// Center part; no platform here): the local player is signed in once Authenticate is asked;
// reported scores and achievement progress are kept (ReportedScores, ReportedProgress) and
// answered with success while signed in; the platform UIs only log.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		public static readonly Dictionary<string, long> ReportedScores = new Dictionary<string, long>();
		public static readonly Dictionary<string, double> ReportedProgress = new Dictionary<string, double>();

		static readonly LocalUser s_localUser = new LocalUser();

		public static ILocalUser localUser
		{
			get { return s_localUser; }
		}

		// ------------------------------------------------------
		public static IAchievement CreateAchievement()
		{
			return new Achievement();
		}

		public static ILeaderboard CreateLeaderboard()
		{
			return new Leaderboard();
		}

		// ------------------------------------------------------
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			bool ok = s_localUser.authenticated;
			if (ok)
			{
				ReportedProgress[achievementID] = progress;
			}
			Debug.Log("Social: ReportProgress " + achievementID + " " + progress + (ok ? "" : " (not signed in)"));
			callback?.Invoke(ok);
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			bool ok = s_localUser.authenticated;
			if (ok)
			{
				ReportedScores[board] = score;
			}
			Debug.Log("Social: ReportScore " + board + " " + score + (ok ? "" : " (not signed in)"));
			callback?.Invoke(ok);
		}

		// ------------------------------------------------------
		public static void ShowAchievementsUI()
		{
			Debug.Log("Social: ShowAchievementsUI");
		}

		public static void ShowLeaderboardUI()
		{
			Debug.Log("Social: ShowLeaderboardUI");
		}

		// ------------------------------------------------------
		class LocalUser : ILocalUser
		{
			public bool authenticated { get; private set; }

			public UserState state { get; private set; } = UserState.Offline;

			public void Authenticate(Action<bool> callback)
			{
				authenticated = true;
				state = UserState.Online;
				Debug.Log("Social: local player signed in");
				callback?.Invoke(true);
			}
		}

		class Achievement : IAchievement
		{
			public string id { get; set; }
		}

		class Leaderboard : ILeaderboard
		{
			public string id { get; set; }
			public UserScope userScope { get; set; }
			public TimeScope timeScope { get; set; }

			public void LoadScores(Action<bool> callback)
			{
				// No scores are loaded; the callback only reports whether the player is signed in,
				// where Unity's leaderboard fills in its scores.
				Debug.Log("Social: LoadScores " + id);
				callback?.Invoke(s_localUser.authenticated);
			}
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public enum UserState
	{
		Online,
		Offline
	}

	public enum UserScope
	{
		/// <summary>
		/// Value 0 has no name here, although it is a new leaderboard's default; in Unity, 0 is
		/// Global.
		/// </summary>
		FriendsOnly = 1
	}

	public enum TimeScope
	{
		/// <summary>
		/// Unity also has Today and Week as 0 and 1, which are not named here.
		/// </summary>
		AllTime = 2
	}

	public interface IUserProfile
	{
		UserState state { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }

		void Authenticate(Action<bool> callback);
	}

	public interface IAchievement
	{
		string id { get; set; }
	}

	public interface ILeaderboard
	{
		string id { get; set; }
		UserScope userScope { get; set; }
		TimeScope timeScope { get; set; }

		void LoadScores(Action<bool> callback);
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public static class GameCenterPlatform
	{
		public static void ResetAllAchievements(Action<bool> callback)
		{
			Social.ReportedProgress.Clear();
			Debug.Log("Social: achievements reset");
			callback?.Invoke(true);
		}
	}
}
