// Stand-in for the game's accounts/config server: the accounts endpoints (account per device, profile, store, friends, news, gifts, rewards).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

sealed class StandInAccounts
{
	public sealed class Account
	{
		public string Id;
		public string FacebookId;
		public Dictionary<string, JsonObject> Games = new Dictionary<string, JsonObject>();
		public List<JsonObject> Gifts = new List<JsonObject>();
		public List<JsonObject> Friends = new List<JsonObject>();
		public int Rewards;
	}

	readonly string resourcesDir;
	readonly Dictionary<string, Account> byId = new Dictionary<string, Account>();
	readonly Dictionary<string, Account> byDevice = new Dictionary<string, Account>();
	int nextGiftId = 1;
	public readonly List<JsonObject> News = new List<JsonObject>();
	public string SupportEmail = "support@mobile-games.example";

	public StandInAccounts(string resourcesDir)
	{
		this.resourcesDir = resourcesDir;
	}

	public Account ForDevice(string deviceId)
	{
		Account account;
		if (!byDevice.TryGetValue(deviceId, out account))
		{
			account = ById(Guid.NewGuid().ToString("N").Substring(0, 24));
			byDevice[deviceId] = account;
		}
		return account;
	}

	// An id the server doesn't know (it keeps accounts only while it runs) gets a new, empty account.
	Account ById(string id)
	{
		Account account;
		if (!byId.TryGetValue(id, out account))
		{
			account = new Account { Id = id };
			byId[id] = account;
		}
		return account;
	}

	public int AddGift(Account account, string internalId)
	{
		int id = nextGiftId++;
		account.Gifts.Add(new JsonObject { ["giftId"] = id, ["internalId"] = internalId });
		return id;
	}

	public StandInReply Answer(string endpoint, JsonObject request, string trafficReducerCode)
	{
		string gameId = Str(request, "gameId") ?? "MS1";
		Account account = Str(request, "DMOId") != null ? ById(Str(request, "DMOId")) : null;
		JsonObject reply = Ok();
		switch (endpoint)
		{
		case "user/find-or-create-dmoid":
			reply["account"] = AccountJson(ForDevice(Str(request, "deviceId") ?? ""), gameId);
			return new StandInReply(reply);
		case "user/get-profile":
			if (account == null)
			{
				return Fail(400, "missing DMOId");
			}
			reply["account"] = AccountJson(account, gameId);
			return new StandInReply(reply);
		case "user/get-profile-with-external-id":
			foreach (Account known in byId.Values)
			{
				if (known.FacebookId != null && known.FacebookId == Str(request, "external_id"))
				{
					reply["account"] = AccountJson(known, gameId);
					return new StandInReply(reply);
				}
			}
			return Fail(404, "no account with this external id");
		case "user/update-profile":
			if (account == null || !(request["gameFields"] is JsonObject))
			{
				return Fail(400, "missing DMOId or gameFields");
			}
			account.Games[gameId] = (JsonObject)request["gameFields"].DeepClone();
			return new StandInReply(reply);
		case "user/assign-external-id":
			if (account == null)
			{
				return Fail(400, "missing DMOId");
			}
			account.FacebookId = Str(request, "external_id");
			return new StandInReply(reply);
		case "user/get-friends":
			if (account == null)
			{
				return Fail(400, "missing DMOId");
			}
			return List(reply, "friends", Friends(account, Str(request, "friendFields")), trafficReducerCode);
		case "store":
			return List(reply, "storeItems", StoreItems(), trafficReducerCode);
		case "game/get-news":
			return List(reply, "news", new JsonArray(News.ConvertAll(n => n.DeepClone()).ToArray()), trafficReducerCode);
		case "gift/get-gifts":
			if (account == null)
			{
				return Fail(400, "missing DMOId");
			}
			return List(reply, "gifts", new JsonArray(account.Gifts.ConvertAll(g => g.DeepClone()).ToArray()), trafficReducerCode);
		case "gift/consume-gift":
			if (account == null || account.Gifts.RemoveAll(g => (int)g["giftId"] == Int(request, "giftId")) == 0)
			{
				return Fail(404, "no such gift");
			}
			return new StandInReply(reply);
		case "offer-reward/get-reward":
			if (account == null)
			{
				return Fail(400, "missing DMOId");
			}
			reply["currency"] = account.Rewards.ToString();
			return new StandInReply(reply);
		case "offer-reward/consume-reward":
			if (account == null)
			{
				return Fail(400, "missing DMOId");
			}
			account.Rewards += Int(request, "currency");
			reply["currency"] = account.Rewards.ToString();
			return new StandInReply(reply);
		case "game/get-misc-configuration":
			reply["supportEmailAddress"] = SupportEmail;
			return new StandInReply(reply);
		case "user/update-friends":
		case "user/record-purchase":
		case "user/revoke-purchase":
			return new StandInReply(reply);
		default:
			StandInReply unknown = Fail(404, "unknown endpoint " + endpoint);
			unknown.Status = 404;
			return unknown;
		}
	}

	static JsonObject Ok()
	{
		return new JsonObject { ["querySuccess"] = true, ["responseCode"] = 200, ["dataPresent"] = true, ["message"] = "" };
	}

	static StandInReply Fail(int code, string message)
	{
		return new StandInReply(new JsonObject { ["querySuccess"] = false, ["responseCode"] = code, ["dataPresent"] = false, ["message"] = message });
	}

	// A list reply carries its ETag; when the client sent the same one back, the body says 304 and
	// leaves the list out.
	static StandInReply List(JsonObject reply, string key, JsonArray items, string trafficReducerCode)
	{
		string eTag = "\"" + Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(items.ToJsonString()))).ToLowerInvariant() + "\"";
		if (eTag == trafficReducerCode)
		{
			reply["responseCode"] = 304;
		}
		else
		{
			reply[key] = items;
		}
		return new StandInReply(reply) { ETag = eTag };
	}

	// The account with each game's profile (an empty one for the asking game before it saved any).
	static JsonObject AccountJson(Account account, string gameId)
	{
		JsonObject json = new JsonObject { ["_id"] = account.Id, ["game_" + gameId] = new JsonObject() };
		foreach (KeyValuePair<string, JsonObject> game in account.Games)
		{
			json["game_" + game.Key] = game.Value.DeepClone();
		}
		return json;
	}

	// Each friend with the asked fields and fbId (every field when none is asked).
	static JsonArray Friends(Account account, string fieldNames)
	{
		JsonArray friends = new JsonArray();
		List<string> fields = new List<string>((fieldNames ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries));
		foreach (JsonObject friend in account.Friends)
		{
			JsonObject entry = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> field in friend)
			{
				if (fields.Count == 0 || fields.Contains(field.Key) || field.Key == "fbId")
				{
					entry[field.Key] = field.Value == null ? null : field.Value.DeepClone();
				}
			}
			friends.Add(entry);
		}
		return friends;
	}

	// The store the game ships (Resources/MIGS/store), read at each request.
	JsonArray StoreItems()
	{
		foreach (string ext in new[] { ".json", ".txt" })
		{
			string file = Path.Combine(resourcesDir, "MIGS", "store" + ext);
			if (File.Exists(file))
			{
				JsonObject store = JsonNode.Parse(File.ReadAllText(file)) as JsonObject;
				if (store != null && store["storeItems"] is JsonArray)
				{
					return (JsonArray)store["storeItems"].DeepClone();
				}
			}
		}
		return new JsonArray();
	}

	static string Str(JsonObject obj, string key)
	{
		JsonNode node = obj[key];
		return node is JsonValue ? node.ToString() : null;
	}

	static int Int(JsonObject obj, string key)
	{
		int value;
		return int.TryParse(Str(obj, key), out value) ? value : 0;
	}
}
