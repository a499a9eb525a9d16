using System.Collections.Generic;
using UnityEngine;

// The game's Facebook behaviour over FacebookSELLARIA: signs in, then fetches the player's own
// info (linked to the MIGS profile) and the friend list that names leaderboard rows.
public static class FBBHVRManager
{
	private static Notify notify = new Notify(typeof(FBBHVRManager).Name);

	// Set while a sign-in leaves the app for Facebook, so the resume it causes is not taken as a
	// fresh return to the game.
	public static bool isCalled = false;

	public static FacebookSELLARIA.UserInfo myInfo = new FacebookSELLARIA.UserInfo(string.Empty, string.Empty);

	// Null until the friend list has been fetched.
	public static List<FacebookSELLARIA.UserInfo> friendsInfo = null;

	// The callback gets the sign-in result once the player's own info has been asked for.
	public static void Login(string location, FacebookSELLARIA.DelegateLogInResult callback)
	{
		isCalled = true;
		AnalyticsManager.LogGameAction(location, "facebook", "login", string.Empty, -1);
		FacebookSELLARIA.Instance.LogIn(delegate(FacebookSELLARIA.LoginResult result)
		{
			if (result != FacebookSELLARIA.LoginResult.Success)
			{
				notify.Info("Facebook login result " + result);
				if (callback != null)
				{
					callback(result);
				}
				return;
			}

			GetFriends();
			FacebookSELLARIA.Instance.GetMyInfo(delegate(FacebookSELLARIA.RequestResult infoResult, FacebookSELLARIA.UserInfo info)
			{
				if (infoResult == FacebookSELLARIA.RequestResult.Success && info != null)
				{
					myInfo = info;
					PlayerProfileData.Instance.FacebookID = info.id;
					MIGSInterface.Instance.SetFacebook(info.id, FacebookSELLARIA.Instance.GetAccessToken());
				}
				else
				{
					notify.Warning("Get my info failed " + infoResult);
				}
				if (callback != null)
				{
					callback(result);
				}
			});
		});
	}

	public static void Logout()
	{
		FacebookSELLARIA.Instance.LogOut();
		myInfo = new FacebookSELLARIA.UserInfo(string.Empty, string.Empty);
		friendsInfo = null;
	}

	private static void GetFriends()
	{
		FacebookSELLARIA.Instance.GetFriends(delegate(FacebookSELLARIA.RequestResult result, List<FacebookSELLARIA.UserInfo> friends)
		{
			if (result == FacebookSELLARIA.RequestResult.Success)
			{
				friendsInfo = friends;
			}
			else
			{
				notify.Warning("Get friends failed " + result);
			}
		});
	}

	// An unknown id gives an empty name.
	public static string GetFriendName(string fbId)
	{
		if (friendsInfo != null)
		{
			foreach (FacebookSELLARIA.UserInfo friend in friendsInfo)
			{
				if (friend.id == fbId)
				{
					return friend.name;
				}
			}
		}
		return string.Empty;
	}

	// A picture the engine could not decode comes back as a tiny error texture (8x8 or less);
	// a real profile picture is at least 50 pixels a side.
	public static bool IsValidFBPhoto(Texture photo)
	{
		return photo != null && photo.width > 8 && photo.height > 8;
	}
}
