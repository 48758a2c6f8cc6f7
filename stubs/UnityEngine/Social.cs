// Stand-in for the Unity engine: Social and UnityEngine.SocialPlatforms. No platform: the local user
// is always signed out, sign-in fails, and there are no achievements.
using System;

namespace UnityEngine.SocialPlatforms
{
	public enum UserState
	{
		Online = 0,
		OnlineAndAway = 1,
		OnlineAndBusy = 2,
		Offline = 3,
		Playing = 4
	}

	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}

	public interface IAchievement
	{
		void ReportProgress(Action<bool> callback);
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
		bool hidden { get; }
		DateTime lastReportedDate { get; }
	}

	public interface IAchievementDescription
	{
		string id { get; set; }
		string title { get; }
		Texture2D image { get; }
		string achievedDescription { get; }
		string unachievedDescription { get; }
		bool hidden { get; }
		int points { get; }
	}

	public interface IScore
	{
		void ReportScore(Action<bool> callback);
		string leaderboardID { get; set; }
		long value { get; set; }
		DateTime date { get; }
		string formattedValue { get; }
		string userID { get; }
		int rank { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void LoadAchievements(Action<IAchievement[]> callback);
		void ShowAchievementsUI();
	}

	public interface ILeaderboard
	{
		string id { get; set; }
		bool loading { get; }
	}

	internal sealed class LocalUser : ILocalUser
	{
		public void Authenticate(Action<bool> callback)
		{
			if (callback != null)
			{
				// Sign-in always reports failure here. Unity's default local platform signs the
				// user in and reports success.
				callback(false);
			}
		}

		public void LoadFriends(Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}

		public IUserProfile[] friends
		{
			get { return new IUserProfile[0]; }
		}

		public bool authenticated
		{
			get { return false; }
		}

		public bool underage
		{
			get { return false; }
		}

		public string userName
		{
			get { return "Lerpz"; }
		}

		public string id
		{
			get { return "0"; }
		}

		public bool isFriend
		{
			get { return false; }
		}

		public UserState state
		{
			get { return UserState.Offline; }
		}

		public Texture2D image
		{
			get { return null; }
		}
	}

	internal sealed class Achievement : IAchievement
	{
		public void ReportProgress(Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}

		public string id { get; set; }

		public double percentCompleted { get; set; }

		public bool completed
		{
			get { return percentCompleted >= 100.0; }
		}

		public bool hidden
		{
			get { return false; }
		}

		public DateTime lastReportedDate
		{
			get { return DateTime.MinValue; }
		}
	}

	// The platform with no service behind it.
	internal sealed class NoSocialPlatform : ISocialPlatform
	{
		private readonly LocalUser m_user = new LocalUser();

		public ILocalUser localUser
		{
			get { return m_user; }
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			if (callback != null)
			{
				callback(new IAchievement[0]);
			}
		}

		public void ShowAchievementsUI()
		{
		}
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		private static ISocialPlatform s_active = new NoSocialPlatform();

		// A sign-in plugin may set its own platform here, as in Unity.
		public static ISocialPlatform Active
		{
			get { return s_active; }
			set { s_active = value ?? new NoSocialPlatform(); }
		}

		public static ILocalUser localUser
		{
			get { return Active.localUser; }
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Active.ReportProgress(achievementID, progress, callback);
		}

		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			Active.LoadAchievements(callback);
		}

		public static void ShowAchievementsUI()
		{
			Active.ShowAchievementsUI();
		}
	}
}
