/*
 * Keeps the player's friend lists and the friends' level progress and scores. The constructor
 * first loads all four lists from the account's storage, then asks the social helper for friends
 * and invitable friends and the backend for progress and scores. Each successful answer replaces
 * its list and saves it back to storage, so the cached copy is what callers get until an answer
 * arrives. Progress and score answers are parsed from JSON, grouped by level and announced through
 * their changed events. onInit fires once, after both backend requests have answered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;

/// <summary>The player's social friends, the friends they can invite, and the friends' level progress and scores.</summary>
public interface IFriendStore
{
	event Action FriendLevelProgressChanged;
	event Action FriendLevelScoreChanged;
	FriendDataList GetFriendList();
	InvitableFriendList GetInvitableFriendList();
	FriendData GetFriendDataBySocialId(string socialId);
	FriendProgressList GetFriendProgressList();
	FriendScoreList GetFriendScoreList();
}

/// <summary>
/// Starts from the lists cached in the account's storage, then refreshes the friends from the social
/// network and their progress and scores from the game server, saving each list it gets.
/// onInit reports whether the server's progress and scores were loaded (true at once without a backend).
/// </summary>
public class FriendStore : IFriendStore
{
	public event Action FriendLevelProgressChanged;
	public event Action FriendLevelScoreChanged;

	private ILocalStorage localStorage;
	private FriendDataList friends;
	private InvitableFriendList invitableFriends;
	private FriendProgressList friendProgress;
	private FriendScoreList friendScores;

	public FriendStore(ILocalStorage localStorage, IBackendHandler backendHandler, Action<bool> onInit)
	{
		this.localStorage = localStorage;
		friends = localStorage.LoadUserData<FriendDataList>();
		invitableFriends = localStorage.LoadUserData<InvitableFriendList>();
		friendProgress = localStorage.LoadUserData<FriendProgressList>();
		friendScores = localStorage.LoadUserData<FriendScoreList>();

		ISocialHelper social = PPLSDK.SocialHelper;
		if (social != null)
		{
			// The social callbacks replace a list only when the call succeeds; on failure the list
			// loaded from storage stays in use.
			social.GetFriends((ok, list) => { if (ok) { friends = list; localStorage.SaveUserData(friends); } });
			social.GetInviatableFriends((ok, list) => { if (ok) { invitableFriends = list; localStorage.SaveUserData(invitableFriends); } });
		}
		if (backendHandler == null)
		{
			if (onInit != null) onInit(true);
			return;
		}

		// pending counts the two backend requests, and allLoaded is true only if both answers
		// parse. For example, progress parsing and scores failing gives onInit(false), fired after
		// the second answer whichever order they come in.
		int pending = 2;
		bool allLoaded = true;
		Action<bool> done = ok =>
		{
			allLoaded &= ok;
			if (--pending == 0 && onInit != null) onInit(allLoaded);
		};
		backendHandler.MakeBackendRequest(string.Format(BackendURL.FriendProgress, backendHandler.GetUserID()), r => done(onProgress(r)), (string)null, IWWW2_HttpMethod.GET);
		backendHandler.MakeBackendRequest(string.Format(BackendURL.FriendScore, backendHandler.GetUserID()), r => done(onScores(r)), (string)null, IWWW2_HttpMethod.GET);
	}

	public FriendDataList GetFriendList() { return friends; }

	public InvitableFriendList GetInvitableFriendList() { return invitableFriends; }

	public FriendData GetFriendDataBySocialId(string socialId)
	{
		// FirstOrDefault gives null when no friend has this social id.
		return friends.FirstOrDefault(f => f.SocialId == socialId);
	}

	public FriendProgressList GetFriendProgressList() { return friendProgress; }

	public FriendScoreList GetFriendScoreList() { return friendScores; }

	// {"friends":[{"facebookId","levelID","lastPlayedAt"}]}: each friend's furthest level, grouped here by level.
	private bool onProgress(BackendResult result)
	{
		ProgressJSON data = parse<ProgressJSON>(result);
		if (data == null || data.friends == null) return false;
		var list = new FriendProgressList();
		// Friends are grouped by levelID in ascending order, with ids and play times kept in
		// parallel arrays in the same order. For example, friends at levels 5, 3 and 5 give a
		// level-3 entry with one friend, then a level-5 entry with two.
		foreach (var level in data.friends.GroupBy(f => f.levelID).OrderBy(g => g.Key))
			list.Add(new FriendProgress(level.Key, level.Select(f => f.facebookId).ToArray(), level.Select(f => f.lastPlayedAt).ToArray()));
		friendProgress = list;
		localStorage.SaveUserData(friendProgress);
		if (FriendLevelProgressChanged != null) FriendLevelProgressChanged();
		return true;
	}

	// {"scores":[{"facebookId","levelID","score"}]}: the friends' best scores, grouped here by level.
	private bool onScores(BackendResult result)
	{
		ScoresJSON data = parse<ScoresJSON>(result);
		if (data == null || data.scores == null) return false;
		var list = new FriendScoreList();
		// Each level's scores keep the order the server sent them in; no sorting by score is done
		// here.
		foreach (var level in data.scores.GroupBy(s => s.levelID).OrderBy(g => g.Key))
			list.Add(new FriendScoreLevel(level.Key, level.Select(s => new FriendScore { SocialId = s.facebookId, Score = s.score }).ToList()));
		friendScores = list;
		localStorage.SaveUserData(friendScores);
		if (FriendLevelScoreChanged != null) FriendLevelScoreChanged();
		return true;
	}

	private static T parse<T>(BackendResult result) where T : class
	{
		// A failed request, or a body that cannot be deserialized, gives null. The callers then
		// return false, which counts as a failed load for onInit.
		if (!result.Success) return null;
		try { return JsonReader.Deserialize<T>(result.Body); }
		catch (Exception e) { UnityEngine.Debug.LogWarning("[FriendStore]" + e.Message); return null; }
	}

	internal class ProgressJSON { public FriendLevelJSON[] friends; }
	internal class FriendLevelJSON { public string facebookId; public int levelID; public DateTime lastPlayedAt; }
	internal class ScoresJSON { public FriendScoreJSON[] scores; }
	internal class FriendScoreJSON { public string facebookId; public int levelID; public int score; }
}
