// Stand-ins for the outside packages and services that no registry serves, with only the members the game calls:
// the anti-cheat package's obscured types (plain values, no encryption), the analytics service (logs), the ad
// service (interstitials logged and counted), and the game's server, sign-in and leaderboard services (a local
// user kept in memory, signed out, not paid: ads show).
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredInt
	{
		readonly int value;

		ObscuredInt(int value)
		{
			this.value = value;
		}

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt obscured) { return obscured.value; }
		public override string ToString() { return value.ToString(); }
	}

	public struct ObscuredBool
	{
		readonly bool value;

		ObscuredBool(bool value)
		{
			this.value = value;
		}

		public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
		public static implicit operator bool(ObscuredBool obscured) { return obscured.value; }
		public override string ToString() { return value.ToString(); }
	}

	/// <summary>Kept in PlayerPrefs.</summary>
	public static class ObscuredPrefs
	{
		public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }
		public static int GetInt(string key) { return PlayerPrefs.GetInt(key); }
		public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
	}
}

namespace BitAnalytics
{
	public static class Analytics
	{
		public static void Event(string name) { Debug.Log("Analytics: " + name); }
		public static void Event(string name, float value) { Debug.Log("Analytics: " + name + " " + value); }
		public static void Event(string name, string label, string category) { Debug.Log("Analytics: " + name + " " + label + " " + category); }
	}
}

namespace Ads
{
	public static class AdVendor
	{
		static bool _initialised;
		public static int InterstitialsShown;

		public static void Init(string appKey) { _initialised = true; }
		public static bool InterstitialAvailable() { return _initialised; }

		public static void ShowInterstitial()
		{
			InterstitialsShown++;
			Debug.Log("Ad: interstitial shown");
		}
	}
}

namespace TBM.Server
{
	public static class ServerAssistant
	{
		public static bool IsAuthenticated() { return false; }
	}
}

namespace LANTAVAN.Server
{
	public static class AchievementTriggers
	{
		public static void UnlockScoreBasedAchievement(int score) { Debug.Log("Achievements: score " + score); }
	}
}

namespace GooglePlayGames
{
	public static class GameService
	{
		/// <summary>The best score the leaderboard was sent.</summary>
		public static int Highscore;

		public static void UpdateHighscore(int score) { Highscore = Math.Max(Highscore, score); }
	}
}

/// <summary>The game server's local user; nobody is signed in and nothing was bought, so ads show.</summary>
public static class UserAssistant
{
	public class User
	{
		public int giftUnlockTier, currency, highScore;
		public bool tutorialComplete;
	}

	public static User LocalUser = new User();

	public static bool IsTutorialComplete() { return LocalUser.tutorialComplete; }
	public static bool DisplayAds() { return true; }

	public static void SetCompletedTutorial(Action callback)
	{
		LocalUser.tutorialComplete = true;
		callback?.Invoke();
	}

	public static void SetHighScore(int score, Action callback)
	{
		LocalUser.highScore = score;
		callback?.Invoke();
	}
}
