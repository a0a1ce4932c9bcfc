// Stand-in for the game's backend server: a small HTTP server on the loopback interface that keeps what the
// game sends (users on login, progress events, gold and its transactions, gifts, messages, redeemed rewards)
// in memory and answers from it, in the JSON envelope the game's transport asks for with X-Unity-Response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed class Server : IDisposable
	{
		/// <summary>One account: made on its first login, found again by device id or Facebook id.</summary>
		public class User
		{
			public int Id, ItemId, Gold, Tickets, LastUnlocked;
			public string DeviceId, FacebookId, Name, Token;
			public DateTime TokenExpiry, LastPlayed, LastTicketAdded = DateTime.UtcNow;
			public readonly SortedDictionary<int, int> Scores = new SortedDictionary<int, int>();
			public readonly SortedDictionary<int, Chapter> Chapters = new SortedDictionary<int, Chapter>();
			public readonly List<string> Charms = new List<string>(), AdvertisingTokens = new List<string>();
			public readonly List<JObject> GoldTransactions = new List<JObject>(), Inbox = new List<JObject>(), Rewards = new List<JObject>(), Devices = new List<JObject>();
			public readonly Dictionary<(string type, int? level), int> Gifts = new Dictionary<(string, int?), int>();
		}

		public class Chapter { public bool Unlocked; public int BoughtMapPieces; public readonly List<string> Friends = new List<string>(); }

		readonly HttpListener listener = new HttpListener();
		readonly List<User> users = new List<User>();
		/// <summary>DataCubes key/value documents by "game/user": revision and the private and public data.</summary>
		readonly Dictionary<string, JObject> cubes = new Dictionary<string, JObject>();
		readonly object gate = new object();
		Thread loop;

		/// <summary>Base address without a trailing slash, e.g. http://127.0.0.1:PORT (the game's Game endpoint).</summary>
		public string Url { get; }
		/// <summary>Gold prices of what the game buys with "buy": key "itemType/item" or, per unit, "itemType".</summary>
		public readonly Dictionary<string, int> Prices = new Dictionary<string, int>();
		/// <summary>Resolves a Facebook access token to the user's (id, name); null rejects it. The server cannot ask Facebook.</summary>
		public Func<string, (string id, string name)?> FacebookTokens = t => null;
		public TimeSpan TokenLifetime = TimeSpan.FromDays(30);
		/// <summary>Requests answered, as "METHOD path".</summary>
		public readonly List<string> Log = new List<string>();

		/// <summary>Port 0 takes a free one.</summary>
		public Server(int port = 0)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Url = "http://localhost:" + port;
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			loop = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
			loop.Start();
		}

		public IReadOnlyList<User> Users { get { lock (gate) return users.ToList(); } }

		public void Dispose() { listener.Close(); }

		void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = listener.GetContext(); } catch (Exception) { return; }
				try { Handle(ctx); } catch (Exception e) { Console.Error.WriteLine("[GameServer] " + e); }
			}
		}

		void Handle(HttpListenerContext ctx)
		{
			var req = ctx.Request;
			string method = req.Headers["X-HTTP-Method-Override"] ?? req.HttpMethod;
			string text = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
			JToken body = string.IsNullOrEmpty(text) ? new JObject() : JToken.Parse(text);
			int status; JToken reply;
			lock (gate)
			{
				Log.Add(method + " " + req.Url.AbsolutePath);
				(status, reply) = Route(method, req.Url.AbsolutePath.TrimEnd('/').Split('/').Skip(1).ToArray(), body, req.Headers["Authorization"]);
			}
			// The transport asks for an envelope (sent with HTTP 200) and reads the status from it.
			bool envelope = string.Equals(req.Headers["X-Unity-Response"], "True", StringComparison.OrdinalIgnoreCase);
			JToken output = envelope ? new JObject { ["status"] = status, ["headers"] = new JObject { ["Content-Type"] = "application/json" }, ["body"] = reply } : reply;
			byte[] bytes = Encoding.UTF8.GetBytes(output.ToString(Newtonsoft.Json.Formatting.None));
			ctx.Response.StatusCode = envelope ? 200 : status;
			ctx.Response.ContentType = "application/json";
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.Close();
		}

		static (int, JToken) Error(int status, string message) { return (status, new JObject { ["error"] = message }); }
		static readonly JObject Ok = new JObject();

		(int, JToken) Route(string method, string[] p, JToken body, string authorization)
		{
			if (p.Length == 1 && p[0] == "google" && method == "POST") return (200, new JObject { ["valid"] = false });
			if (p.Length >= 5 && p[0] == "datacubes" && p[1] == "v2")
				return DataCube(method, p[2] == "games" ? p[3] + "/" + (p.Length > 5 ? p[5] : "") : p[4] + "/" + p[3], body);
			if (p.Length < 3 || p[0] != "api" || p[1] != "v2") return Error(404, "not found");
			if (p[2] == "login" && p.Length == 4 && method == "POST")
				return p[3] == "mobile_device" ? LoginDevice(body) : p[3] == "facebook" ? LoginFacebook(body) : Error(404, "not found");
			if (p.Length < 4 || !int.TryParse(p[3], out int id)) return Error(404, "not found");
			User u = p[2] == "users" ? users.FirstOrDefault(x => x.Id == id) : p[2] == "user_items" ? users.FirstOrDefault(x => x.ItemId == id) : null;
			if (u == null) return Error(404, "no such user");
			if (authorization != "token " + u.Token || DateTime.UtcNow > u.TokenExpiry) return Error(401, "unauthorized");
			string route = p[2] + "/" + string.Join("/", p.Skip(4));
			switch (method + " " + route)
			{
				case "GET users/game_progress": return (200, Progress(u));
				case "POST users/game_progress": return ProgressEvents(u, body);
				case "GET users/messages": return (200, new JObject { ["messages"] = new JArray(u.Inbox) });
				case "POST users/messages": return Messages(u, body);
				case "GET users/message_count": return (200, new JObject { ["messageCount"] = u.Inbox.Count });
				case "GET users/facebook_friends/level_progress":
					return (200, new JObject { ["friends"] = new JArray(Friends(u).Select(f => new JObject { ["facebookId"] = f.FacebookId, ["levelID"] = f.LastUnlocked, ["lastPlayedAt"] = f.LastPlayed })) });
				case "GET users/facebook_friends/game_score":
					return (200, new JObject { ["scores"] = new JArray(Friends(u).SelectMany(f => f.Scores.Select(s => new JObject { ["facebookId"] = f.FacebookId, ["levelID"] = s.Key, ["score"] = s.Value }))) });
				case "POST users/devices": u.Devices.Add((JObject)body); return (200, Ok);
				case "GET user_items/": return (200, Items(u));
				case "POST user_items/buy": return Buy(u, body);
				case "POST user_items/gold":
					foreach (JObject g in body["golds"] ?? new JArray()) { u.Gold += (int)g["amount"]; u.GoldTransactions.Add(g); }
					return (200, Items(u));
				case "POST user_items/remove_gold":
					int amount = (int)body["amount"];
					if (amount > u.Gold) return Error(422, "not enough gold");
					u.Gold -= amount; u.GoldTransactions.Add((JObject)body);
					return (200, Items(u));
				case "GET user_items/gifts": return (200, new JObject { ["gifts"] = new JArray(u.Gifts.Where(g => g.Value > 0).Select(g => new JObject { ["levelNumber"] = g.Key.level, ["giftType"] = g.Key.type, ["giftAmount"] = g.Value })) });
				case "POST user_items/gifts": return GiftTransactions(u, body);
				case "POST user_items/redeem_rewards": u.Rewards.AddRange((body["rewards"] ?? new JArray()).Cast<JObject>()); return (200, Ok);
				case "GET user_items/rewards": return (200, new JObject { ["rewards"] = new JArray(u.Rewards.Select(r => new JObject { ["eventId"] = r["eventId"], ["level"] = r["level"]?.Type == JTokenType.Integer ? r["level"] : 0, ["redeemedAt"] = r["redeemedAt"] })) });
				case "POST user_items/advertising_tokens": u.AdvertisingTokens.Add((string)body["advertisingToken"]); return (200, Ok);
			}
			return Error(404, "not found");
		}

		User NewUser()
		{
			var u = new User { Id = users.Count + 1, ItemId = 1001 + users.Count };
			users.Add(u);
			return u;
		}

		JObject Session(User u)
		{
			u.Token = Guid.NewGuid().ToString("N");
			u.TokenExpiry = DateTime.UtcNow + TokenLifetime;
			return new JObject
			{
				["userId"] = u.Id, ["userItemId"] = u.ItemId, ["firstName"] = u.Name ?? "", ["lastName"] = "", ["gender"] = "", ["locale"] = "",
				["link"] = "", ["timeZone"] = "", ["device"] = u.DeviceId ?? "", ["email"] = "", ["location"] = new JObject(),
				["totalFriends"] = u.FacebookId == null ? 0 : Friends(u).Count(), ["facebookId"] = u.FacebookId,
				["accessToken"] = u.Token, ["accessTokenExpiry"] = u.TokenExpiry.ToString("o")
			};
		}

		(int, JToken) LoginDevice(JToken body)
		{
			string device = (string)body["deviceId"];
			if (string.IsNullOrEmpty(device)) return Error(422, "deviceId missing");
			User u = users.FirstOrDefault(x => x.DeviceId == device && x.FacebookId == null) ?? NewUser();
			u.DeviceId = device;
			return (200, Session(u));
		}

		(int, JToken) LoginFacebook(JToken body)
		{
			var fb = FacebookTokens((string)body["accessToken"] ?? "");
			if (fb == null) return Error(401, "invalid facebook token");
			User u = users.FirstOrDefault(x => x.FacebookId == fb.Value.id) ?? NewUser();
			u.FacebookId = fb.Value.id;
			u.Name = fb.Value.name;
			u.DeviceId = (string)body["deviceId"];
			return (200, Session(u));
		}

		/// <summary>Every other Facebook player counts as a friend: the server has no Facebook graph to ask.</summary>
		IEnumerable<User> Friends(User u) { return users.Where(x => x != u && x.FacebookId != null); }

		JObject Progress(User u)
		{
			var levels = new SortedDictionary<int, int>(u.Scores);
			if (u.LastUnlocked > 0 && !levels.ContainsKey(u.LastUnlocked)) levels[u.LastUnlocked] = 0;
			return new JObject
			{
				["charms"] = new JArray(u.Charms),
				["levelData"] = new JArray(levels.Select(l => new JObject { ["levelID"] = l.Key, ["score"] = l.Value })),
				["chapterData"] = new JArray(u.Chapters.Select(c => new JObject
				{
					["levelID"] = c.Key, ["status"] = c.Value.Unlocked ? "unlocked" : "locked", ["friends"] = new JArray(c.Value.Friends), ["boughtMapPieces"] = c.Value.BoughtMapPieces
				}))
			};
		}

		Chapter ChapterOf(User u, string id)
		{
			int gateId = int.Parse(id);
			if (!u.Chapters.TryGetValue(gateId, out var c)) u.Chapters[gateId] = c = new Chapter();
			return c;
		}

		/// <summary>The events are changes since the last sync; each is applied once.</summary>
		(int, JToken) ProgressEvents(User u, JToken body)
		{
			u.LastPlayed = DateTime.UtcNow;
			foreach (JObject e in body["events"] ?? new JArray())
			{
				string[] a = (e["attr"] ?? new JArray()).Select(x => (string)x).ToArray();
				switch ((string)e["eventType"])
				{
					case "finishLevel":
						int level = int.Parse(a[0]), score = int.Parse(a[1]);
						u.Scores[level] = Math.Max(score, u.Scores.TryGetValue(level, out int old) ? old : 0);
						u.LastUnlocked = Math.Max(u.LastUnlocked, level);
						break;
					case "unlockLevel": u.LastUnlocked = Math.Max(u.LastUnlocked, int.Parse(a[0])); break;
					case "unlockGate": case "unlockChapter": ChapterOf(u, a[0]).Unlocked = true; break;
					case "buyMapPiece": ChapterOf(u, a[0]).BoughtMapPieces++; break;
					case "addFriendMapPiece": var c = ChapterOf(u, a[0]); if (!c.Friends.Contains(a[1])) c.Friends.Add(a[1]); break;
					case "buyCharm": if (!u.Charms.Contains(a[0])) u.Charms.Add(a[0]); break;
					default: return Error(422, "unknown event " + e["eventType"]);
				}
			}
			return (200, Ok);
		}

		/// <summary>Requests go to the inbox of the player with that Facebook id; acknowledged ones leave the sender's inbox.</summary>
		(int, JToken) Messages(User u, JToken body)
		{
			foreach (JObject r in body["requests"] ?? new JArray())
			{
				User to = users.FirstOrDefault(x => x.FacebookId != null && x.FacebookId == (string)r["to"]);
				to?.Inbox.Add(new JObject { ["fbRequestID"] = r["fbRequestID"], ["from"] = u.FacebookId, ["type"] = r["type"], ["levelID"] = r["levelID"], ["extra"] = r["extra"] });
			}
			var acks = new HashSet<string>((body["acknowledgements"] ?? new JArray()).Select(x => (string)x));
			u.Inbox.RemoveAll(m => acks.Contains((string)m["fbRequestID"]));
			return (200, Ok);
		}

		JObject Items(User u)
		{
			return new JObject { ["gold"] = u.Gold, ["ticket"] = u.Tickets, ["lastTicketAdded"] = u.LastTicketAdded.ToString("o"), ["currentTime"] = DateTime.UtcNow.ToString("o"), ["systemMessage"] = "" };
		}

		/// <summary>Charges the listed items at the server's prices; 422 (the game drops it) when one has no price or gold is short.</summary>
		(int, JToken) Buy(User u, JToken body)
		{
			string type = (string)body["itemType"];
			int cost = 0;
			foreach (JToken item in body["items"] ?? new JArray())
			{
				if (Prices.TryGetValue(type + "/" + item, out int price)) cost += price;
				else if (Prices.TryGetValue(type, out price)) cost += price * (item.Type == JTokenType.Integer && type == "ticket_slot" ? (int)item : 1);
				else return Error(422, "no price for " + type + "/" + item);
			}
			if (cost > u.Gold) return Error(422, "not enough gold");
			u.Gold -= cost;
			u.GoldTransactions.Add((JObject)body);
			if (type == "charm") foreach (var item in body["items"]) if (!u.Charms.Contains((string)item)) u.Charms.Add((string)item);
			return (200, Items(u));
		}

		/// <summary>GET answers the document; PUT applies {"operations":[{key,value,scope}],"revision"} when the revision is the current one.</summary>
		(int, JToken) DataCube(string method, string id, JToken body)
		{
			if (!cubes.TryGetValue(id, out JObject cube))
				cubes[id] = cube = new JObject { ["id"] = id.Split('/')[1], ["game"] = id.Split('/')[0], ["revision"] = 0,
					["data"] = new JObject { ["public_data"] = new JObject(), ["private_data"] = new JObject() } };
			if (method == "GET") return (200, cube);
			if (method != "PUT") return Error(404, "not found");
			if (body["operations"] == null) return (422, new JObject(cube) { ["error"] = "MissingOperations" });
			if (body["revision"]?.Type != JTokenType.Integer) return (422, new JObject(cube) { ["error"] = "MissingRevision" });
			if ((int)body["revision"] != (int)cube["revision"]) return (409, new JObject(cube) { ["error"] = "StaleRevision" });
			foreach (JObject op in body["operations"])
			{
				var data = (JObject)cube["data"][(string)op["scope"] == "public" ? "public_data" : "private_data"];
				if (op["value"] == null || op["value"].Type == JTokenType.Null) data.Remove((string)op["key"]);
				else data[(string)op["key"]] = op["value"];
			}
			cube["revision"] = (int)cube["revision"] + 1;
			return (200, cube);
		}

		/// <summary>Adds one of each added gift and takes one of each used gift; a gift the player lacks comes back in useFailed.</summary>
		(int, JToken) GiftTransactions(User u, JToken body)
		{
			foreach (JObject g in body["addGifts"] ?? new JArray())
			{
				var key = ((string)g["giftType"], (int?)g["levelNumber"]);
				u.Gifts[key] = (u.Gifts.TryGetValue(key, out int n) ? n : 0) + 1;
			}
			var useFailed = new JArray();
			foreach (JObject g in body["useGifts"] ?? new JArray())
			{
				var key = ((string)g["giftType"], (int?)g["levelNumber"]);
				if (u.Gifts.TryGetValue(key, out int n) && n > 0) u.Gifts[key] = n - 1;
				else useFailed.Add(g);
			}
			return (200, new JObject { ["addFailed"] = new JObject { ["addGifts"] = new JArray(), ["useGifts"] = new JArray() }, ["useFailed"] = new JObject { ["addGifts"] = new JArray(), ["useGifts"] = useFailed } });
		}
	}
}
