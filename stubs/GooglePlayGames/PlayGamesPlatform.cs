// Stand-in for the Google Play Games plugin for Unity: a social platform that is always signed out.
// Sign-in answers false, no achievement is loaded, a report answers false and the achievements
// screen answers NotAuthorized; nothing is sent anywhere.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
	public enum UIStatus
	{
		Valid,
		InternalError,
		NotAuthorized,
		VersionUpdateRequired,
		Timeout,
		UserClosedUI,
		UiBusy,
		LeftRoom,
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private static PlayGamesPlatform instance;

		private readonly PlayGamesLocalUser user = new PlayGamesLocalUser();

		public static PlayGamesPlatform Instance
		{
			get
			{
				if(instance == null)
				{
					instance = new PlayGamesPlatform();
				}
				return instance;
			}
		}

		/// <summary>
		/// Makes this platform the one behind UnityEngine.Social.
		/// </summary>
		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser
		{
			get { return this.user; }
		}

		public void SignOut()
		{
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if(callback != null)
			{
				callback(false);
			}
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			if(callback != null)
			{
				callback(new IAchievement[0]);
			}
		}

		public void ShowAchievementsUI()
		{
		}

		public void ShowAchievementsUI(Action<UIStatus> callback)
		{
			if(callback != null)
			{
				callback(UIStatus.NotAuthorized);
			}
		}
	}

	public class PlayGamesLocalUser : ILocalUser
	{
		public void Authenticate(Action<bool> callback)
		{
			if(callback != null)
			{
				callback(false);
			}
		}

		public bool authenticated
		{
			get { return false; }
		}

		public string userName
		{
			get { return string.Empty; }
		}

		public string id
		{
			get { return string.Empty; }
		}
	}
}
